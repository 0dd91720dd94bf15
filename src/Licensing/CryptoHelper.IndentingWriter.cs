/*
 * Keeps key/value pairs in insertion order, and writes sectioned key/value text with comments
 * through a TextWriter. OrderedDictionary pairs a Hashtable for lookup by key with an ArrayList of
 * DictionaryEntry that records position, and each setter updates both. IndentingWriter tracks a
 * state that runs from Start, through Preamble, to Section and finally Closed; key/value lines are
 * allowed only once a section header has been written. Fixed text pieces come from LookupString by
 * numeric id.
 */
using System;
using System.Collections;
using System.IO;

namespace Licensing
{
	internal sealed partial class CryptoHelper
	{
		internal sealed partial class OrderedDictionary : IDictionary, ICollection, IEnumerable
		{
			/// <summary>
			/// Maps each key to its value for lookup by key; it must hold the same pairs as
			/// entries.
			/// </summary>
			private Hashtable table;

			/// <summary>
			/// Holds DictionaryEntry items in position order; indexing and Count read from this
			/// list.
			/// </summary>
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
					return ((DictionaryEntry)GetEntryAt(entries, index)).Value;
				}
				set
				{
					// Checks the range against Count, then keeps the stored key, so only the value
					// changes in both the list and the table.
					if (index < 0 || index >= Count)
					{
						throw new ArgumentOutOfRangeException((string)GetResourceString(3416));
					}
					object key = ((DictionaryEntry)entries[index]).Key;
					SetListItem(entries, index, new DictionaryEntry(key, value));
					table[key] = value;
				}
			}

			public object this[object key]
			{
				get
				{
					return GetTableValue(table, key);
				}
				set
				{
					// For an existing key, the value is replaced in both stores at the key's
					// current position, so order is kept; a new key goes through Add.
					if (table.Contains(key))
					{
						SetTableValue(table, key, value);
						SetListItem(entries, IndexOfKey(key), new DictionaryEntry(key, value));
					}
					else
					{
						Add(key, value);
					}
				}
			}

			public ICollection Keys
			{
				get
				{
					// Builds a new list on each call, in entry order, so changing it does not
					// affect the dictionary.
					ArrayList keys = new ArrayList();
					for (int i = 0; i < GetListCount(entries); i++)
					{
						AddToList(keys, ((DictionaryEntry)GetEntryAt(entries, i)).Key);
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
					return commentDelimiter;
				}
				set
				{
					commentDelimiter = value;
				}
			}

			public char AssignDelimiter
			{
				get
				{
					return assignDelimiter;
				}
				set
				{
					assignDelimiter = value;
				}
			}

			public Stream BaseStream
			{
				get
				{
					return baseStream;
				}
			}

			public IndentingWriter(TextWriter writer)
			{
				commentDelimiter = ';';
				assignDelimiter = '=';
				newLine = LookupString(3284);
				indent = new System.Text.StringBuilder();
				this.writer = writer;
				// Only a StreamWriter exposes a stream; for any other writer, BaseStream stays
				// null and Dispose closes only the writer.
				StreamWriter streamWriter = writer as StreamWriter;
				if (streamWriter != null)
				{
					baseStream = streamWriter.BaseStream;
				}
			}

			public void Close()
			{
				writer.Close();
				// Later writes then throw through EnsureNotClosed.
				state = WriterState.Closed;
			}

			public void Flush()
			{
				writer.Flush();
			}

			public override string ToString()
			{
				return writer.ToString();
			}

			public void WriteSection(string name)
			{
				EnsureNotClosed();
				// Entering Section is what allows WriteKeyValue to succeed.
				state = WriterState.Section;
				WriteLine(LookupString(3292) + name + LookupString(3298));
			}

			public void WriteSection(string name, string comment)
			{
				EnsureNotClosed();
				state = WriterState.Section;
				WriteLine(LookupString(3292) + name + LookupString(3298) + FormatComment(comment));
			}

			public void WriteKeyValue(string key, string value)
			{
				EnsureInSection();
				// With the defaults, key "a" and value "b" give "a", the 320 piece, "=", the 320
				// piece, then "b", plus newLine.
				WriteLine(key + LookupString(320) + assignDelimiter + LookupString(320) + FormatValue(value));
			}

			public void WriteKeyValue(string key, string value, string comment)
			{
				EnsureInSection();
				WriteLine(key + LookupString(320) + assignDelimiter + LookupString(320) + FormatValue(value) + FormatComment(comment));
			}

			public void WriteBlankLine()
			{
				EnsureNotClosed();
				// A blank line or comment before any section moves Start to Preamble; in any other
				// state it is left as is.
				if (state == WriterState.Start)
				{
					state = WriterState.Preamble;
				}
				WriteLine("");
			}

			public void WriteComment(string comment)
			{
				EnsureNotClosed();
				if (state == WriterState.Start)
				{
					state = WriterState.Preamble;
				}
				// A null comment writes an empty line instead of the delimiter.
				if (comment != null)
				{
					WriteLine(commentDelimiter + LookupString(320) + comment);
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
				// The flag makes a second Dispose do nothing; the writer is closed first, then the
				// captured stream.
				if (disposed)
				{
					return;
				}
				writer.Close();
				if (baseStream != null)
				{
					baseStream.Close();
				}
				disposed = true;
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
			}

			private string FormatValue(string value)
			{
				if (quoteValues)
				{
					// The quotes are added before Sanitize runs, so the 3410 piece is removed from
					// the quoted text as a whole.
					return Sanitize("\"" + value + "\"");
				}
				return Sanitize(value);
			}

			private void EnsureInSection()
			{
				EnsureNotClosed();
				switch (state)
				{
				// Before any section header, a key/value line is rejected.
				case WriterState.Start:
				case WriterState.Preamble:
					throw new InvalidOperationException(LookupString(3304));
				case WriterState.Closed:
					throw new InvalidOperationException(LookupString(3366));
				}
			}

			private void EnsureNotClosed()
			{
				if (state == WriterState.Closed)
				{
					throw new InvalidOperationException(LookupString(3366));
				}
			}

			private string FormatComment(string comment)
			{
				if (comment == null)
				{
					// A null comment adds no suffix, so the line ends at the value.
					return "";
				}
				return LookupString(320) + commentDelimiter + LookupString(320) + comment;
			}

			private void WriteIndented(string text)
			{
				// Every line goes through here, so the indent text prefixes each one.
				writer.Write(indent.ToString() + text);
			}

			private void WriteLine(string text)
			{
				WriteIndented(text + newLine);
			}

			private string Sanitize(string value)
			{
				return value.Replace(LookupString(3410), "");
			}

			internal static string LookupString(int id)
			{
				return Licensing2.AssemblyIntegrity.DecodeString(id);
			}
		}
	}
}
