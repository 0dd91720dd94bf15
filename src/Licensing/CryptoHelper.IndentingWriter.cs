using System;
using System.Collections;
using System.IO;

namespace Licensing
{
	internal sealed partial class CryptoHelper
	{
		internal sealed partial class OrderedDictionary : IDictionary, ICollection, IEnumerable
		{
			private Hashtable table;

			private ArrayList entries;

			public int Count
			{
				get
				{
					return GetListCount(entries);
				}
			}

			public bool IsFixedSize
			{
				get
				{
					return false;
				}
			}

			public bool IsReadOnly
			{
				get
				{
					return false;
				}
			}

			public bool IsSynchronized
			{
				get
				{
					return false;
				}
			}

			public object this[int index]
			{
				get
				{
					return ((DictionaryEntry)GetListItem(entries, index)).Value;
				}
				set
				{
					if (index < 0 || index >= Count)
					{
						throw new ArgumentOutOfRangeException((string)GetString(3416));
					}
					// Reads the key straight from the list after the bounds check, so the list and
					// the table are updated with the same key and stay in step.
					object key = ((DictionaryEntry)entries[index]).Key;
					SetListItem(entries, index, new DictionaryEntry(key, value));
					// The table is written after the list so that lookups by key return the same
					// value as lookups by position.
					table[key] = value;
				}
			}

			public object this[object key]
			{
				get
				{
					return GetTableItem(table, key);
				}
				set
				{
					if (table.Contains(key))
					{
						SetTableItem(table, key, value);
						// IndexOfKey walks the list, so replacing an existing key costs time in
						// proportion to Count, but the key keeps its original position.
						SetListItem(entries, IndexOfKey(key), new DictionaryEntry(key, value));
					}
					else
					{
						// A new key goes through Add so it is appended at the end and the
						// insertion order is preserved.
						Add(key, value);
					}
				}
			}

			public ICollection Keys
			{
				get
				{
					ArrayList keys = new ArrayList();
					for (int i = 0; i < GetListCount(entries); i++)
					{
						AddToList(keys, ((DictionaryEntry)GetListItem(entries, i)).Key);
					}
					return keys;
				}
			}
		}

		internal partial class IndentingWriter : IDisposable
		{
			public char CommentDelimiter
			{
				get
				{
					return FiKGlxNeNU;
				}
				set
				{
					FiKGlxNeNU = value;
				}
			}

			public char AssignDelimiter
			{
				get
				{
					return lnTGwh9Uvr;
				}
				set
				{
					lnTGwh9Uvr = value;
				}
			}

			public Stream BaseStream
			{
				get
				{
					return N3EGxuksZM;
				}
			}

			public IndentingWriter(TextWriter writer)
			{
				FiKGlxNeNU = ';';
				lnTGwh9Uvr = '=';
				YyNGUAFnTA = LookupString(3284);
				WT8G3QokdN = new System.Text.StringBuilder();
				tC2GsR7rMk = writer;
				// BaseStream is only known when the writer is a StreamWriter; for any other
				// TextWriter it stays null and Dispose closes only the writer.
				StreamWriter streamWriter = writer as StreamWriter;
				if (streamWriter != null)
				{
					N3EGxuksZM = streamWriter.BaseStream;
				}
			}

			public void Close()
			{
				tC2GsR7rMk.Close();
				wK5GbKE68v = WriterState.Closed;
			}

			public void Flush()
			{
				tC2GsR7rMk.Flush();
			}

			public override string ToString()
			{
				return tC2GsR7rMk.ToString();
			}

			public void WriteSection(string name)
			{
				EnsureNotClosed();
				// Starting a section is what allows key and value lines; before this the state is
				// Start or Preamble and EnsureInSection throws.
				wK5GbKE68v = WriterState.Section;
				WriteLine(LookupString(3292) + name + LookupString(3298));
			}

			public void WriteSection(string name, string comment)
			{
				EnsureNotClosed();
				wK5GbKE68v = WriterState.Section;
				WriteLine(LookupString(3292) + name + LookupString(3298) + FormatComment(comment));
			}

			public void WriteKeyValue(string key, string value)
			{
				EnsureInSection();
				WriteLine(key + LookupString(320) + lnTGwh9Uvr + LookupString(320) + FormatValue(value));
			}

			public void WriteKeyValue(string key, string value, string comment)
			{
				EnsureInSection();
				WriteLine(key + LookupString(320) + lnTGwh9Uvr + LookupString(320) + FormatValue(value) + FormatComment(comment));
			}

			public void WriteBlankLine()
			{
				EnsureNotClosed();
				// A blank line or comment before any section moves Start to Preamble, which still
				// refuses key and value lines.
				if (wK5GbKE68v == WriterState.Start)
				{
					wK5GbKE68v = WriterState.Preamble;
				}
				WriteLine("");
			}

			public void WriteComment(string comment)
			{
				EnsureNotClosed();
				if (wK5GbKE68v == WriterState.Start)
				{
					wK5GbKE68v = WriterState.Preamble;
				}
				// A null comment writes an empty line instead of a bare delimiter.
				if (comment != null)
				{
					WriteLine(FiKGlxNeNU + LookupString(320) + comment);
				}
				else
				{
					WriteLine("");
				}
			}

			public void Dispose()
			{
				Dispose(true);
			}

			protected virtual void Dispose(bool disposing)
			{
				// Dispose runs its body only once, so a second call never closes the writer or the
				// stream again.
				if (SjTGy3yROB)
				{
					return;
				}
				tC2GsR7rMk.Close();
				if (N3EGxuksZM != null)
				{
					N3EGxuksZM.Close();
				}
				SjTGy3yROB = true;
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
			}

			private string FormatValue(string value)
			{
				if (pxvGGaSubb)
				{
					// The quotes are added before Sanitize runs, so Sanitize sees them as part of
					// the value.
					return Sanitize("\"" + value + "\"");
				}
				return Sanitize(value);
			}

			private void EnsureInSection()
			{
				EnsureNotClosed();
				switch (wK5GbKE68v)
				{
				case WriterState.Start:
				case WriterState.Preamble:
					throw new InvalidOperationException(LookupString(3304));
				case WriterState.Closed:
					throw new InvalidOperationException(LookupString(3366));
				}
			}

			private void EnsureNotClosed()
			{
				if (wK5GbKE68v == WriterState.Closed)
				{
					throw new InvalidOperationException(LookupString(3366));
				}
			}

			private string FormatComment(string comment)
			{
				// A null comment adds nothing, so the overloads that take a comment behave like
				// the plain ones.
				if (comment == null)
				{
					return "";
				}
				return LookupString(320) + FiKGlxNeNU + LookupString(320) + comment;
			}

			private void WriteIndented(string text)
			{
				tC2GsR7rMk.Write(WT8G3QokdN.ToString() + text);
			}

			private void WriteLine(string text)
			{
				WriteIndented(text + YyNGUAFnTA);
			}

			private string Sanitize(string value)
			{
				return value.Replace(LookupString(3410), "");
			}

			internal static string LookupString(int id)
			{
				return (string)CryptoHost.Lookup.Get(id);
			}
		}
	}
}
