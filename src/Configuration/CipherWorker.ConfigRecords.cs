/*
 * Configuration records are read and written through a line reader, a setting entry and a set of
 * static forwarding helpers. ReadRecord wraps a TextReader in an IniLine and applies delimiter,
 * skip and trim settings chosen by a ReadOptions value. Callers then drive the IniLine with
 * AdvanceReader and query its location, name and tag through the helpers. Each object-typed helper
 * casts its first argument to a concrete reader, writer, entry, sink or enumerator type and
 * forwards one call, so a mismatched argument throws InvalidCastException. RecordFormatException
 * carries a message and, when it holds an IniLine, adds that reader's line and column to its
 * message and serialized data.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;

namespace Configuration
{
	internal sealed partial class CipherWorker
	{
		internal sealed partial class ConfigSource
		{
			/// <summary>
			/// Creates a fresh IniLine over the given TextReader and adjusts its parsing flags for
			/// the requested option; the caller owns the returned reader and releases it through
			/// ReleaseReader.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			private CipherWorker.IniLine ReadRecord(TextReader textReader, CipherWorker.ReadOptions options)
			{
				// Settings the switch does not touch keep whatever values the IniLine constructor
				// gave them.
				CipherWorker.IniLine iniLine = new CipherWorker.IniLine(textReader);
				switch (options)
				{
				// Colon mode replaces the delimiter set with a single ':', so a line such as
				// "key:value" splits at the colon; it also clears skipNext.
				case CipherWorker.ReadOptions.ColonSeparated:
					iniLine.SetSkipNext(false);
					iniLine.SetDelimiters(new char[1] { ':' });
					break;
				// Trimmed mode keeps the constructor's delimiters but turns on trimLeading; any
				// other option value falls through the switch with no changes.
				case CipherWorker.ReadOptions.Trimmed:
					iniLine.SetSkipNext(false);
					iniLine.SetTrimLeading(true);
					break;
				}
				return iniLine;
			}

			/// <summary>
			/// The argument must be an ArrayList; the returned non-generic enumerator is then
			/// advanced with MoveNextElement.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetListEnumerator(object e)
			{
				return ((ArrayList)e).GetEnumerator();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddBuilderValue(object e, object o)
			{
				((CipherWorker.SectionWriter)e).AddValue((string)o);
			}

			/// <summary>
			/// Works on any IEnumerator, including the one from GetListEnumerator; false means no
			/// further element exists.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool MoveNextElement(object e)
			{
				return ((IEnumerator)e).MoveNext();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetElementName(object e)
			{
				return ((CipherWorker.ConfigWriter)e).Name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetElementChildren(object e)
			{
				return ((CipherWorker.ConfigWriter)e).GetChildren();
			}

			/// <summary>
			/// Both key and value go through a string cast, so null passes through unchanged while
			/// a non-string object throws.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddBuilderPair(object e, object o, object value)
			{
				((CipherWorker.SectionWriter)e).AddPair((string)o, (string)value);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static CipherWorker.EntryKind GetSectionLocation(object e)
			{
				return ((CipherWorker.SettingEntry)e).GetLocation();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSectionValue(object e)
			{
				return ((CipherWorker.SettingEntry)e).GetValue();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSectionTag(object e)
			{
				return ((CipherWorker.SettingEntry)e).GetTag();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetElementCount(object e)
			{
				return ((CipherWorker.ConfigWriter)e).GetCount();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CompleteBuilder(object e)
			{
				((CipherWorker.SectionWriter)e).Complete();
			}

			/// <summary>
			/// Closes the TextWriter, which also releases whatever stream it wraps.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CloseWriter(object e)
			{
				((TextWriter)e).Close();
			}

			/// <summary>
			/// Returns the location the IniLine holds at the time of the call.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static CipherWorker.EntryKind GetReaderLocation(object e)
			{
				return ((CipherWorker.IniLine)e).GetLocation();
			}

			/// <summary>
			/// Returns null rather than an empty string when the current line has no tag, as
			/// decided by GetTagText.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetReaderTag(object e)
			{
				return ((CipherWorker.IniLine)e).GetTagText();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetReaderName(object e)
			{
				return ((CipherWorker.IniLine)e).Name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object FindCollectionItem(object e, object o)
			{
				return ((CipherWorker.IReportSink)e).Find((string)o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddCollectionEntry(object e, object o)
			{
				((CipherWorker.IReportSink)e).AddEntry((string)o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddCollectionElement(object e, object o)
			{
				((CipherWorker.IReportSink)e).AddElement((CipherWorker.ConfigWriter)o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetElementAttributes(object e, object o, object value, object tag)
			{
				((CipherWorker.ConfigWriter)e).SetAttributes((string)o, (string)value, (string)tag);
			}

			/// <summary>
			/// Forwards the bool result of IniLine.Read to the caller.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool AdvanceReader(object e)
			{
				return ((CipherWorker.IniLine)e).Read();
			}

			/// <summary>
			/// Calls Close on the IniLine; the reader is not meant to be advanced afterwards.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ReleaseReader(object e)
			{
				((CipherWorker.IniLine)e).Close();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetReaderDelimiters(object e, object o)
			{
				((CipherWorker.IniLine)e).SetDelimiters((char[])o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetReaderSkipFlag(object e, bool o)
			{
				((CipherWorker.IniLine)e).SetSkipNext(o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetReaderTrimFlag(object e, bool o)
			{
				((CipherWorker.IniLine)e).SetTrimLeading(o);
			}
		}

		[Serializable]
		internal sealed class RecordFormatException : SystemException
		{
			/// <summary>
			/// Source of position data; while it is null, LineNumber and ColumnNumber both report 0
			/// and Message falls back to the base text.
			/// </summary>
			private CipherWorker.IniLine reader;

			private string customMessage = string.Empty;

			/// <summary>
			/// Returns the reader's current line, or 0 with no reader attached.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public int LineNumber()
			{
				if (reader != null)
				{
					return reader.GetLine();
				}
				return 0;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public int ColumnNumber()
			{
				if (reader != null)
				{
					return reader.GetColumn();
				}
				return 0;
			}

			/// <summary>
			/// Only with an attached reader is the position appended; otherwise the base message is
			/// returned unchanged.
			/// </summary>
			public override string Message
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					if (reader == null)
					{
						return base.Message;
					}
					CultureInfo culture = CultureInfo.InvariantCulture;
					// The format string receives three arguments in order: base message, column,
					// line; InvariantCulture keeps the numbers free of the current culture's
					// formatting.
					string format = Licensing2.AssemblyIntegrity.DecodeString(2736);
					object[] args = new object[3]
					{
						base.Message,
						ColumnNumber(),
						LineNumber()
					};
					return string.Format(culture, format, args);
				}
			}

			/// <summary>
			/// With no argument the base class keeps its default message, and customMessage is
			/// filled from a decoded string instead.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public RecordFormatException()
				: base()
			{
				customMessage = Licensing2.AssemblyIntegrity.DecodeString(2802);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public RecordFormatException(string e)
				: base(e)
			{
				customMessage = e;
			}

			/// <summary>
			/// Adds the column and line entries only when a reader is attached, so an exception
			/// without one serializes just the base fields.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override void GetObjectData(SerializationInfo e, StreamingContext o)
			{
				base.GetObjectData(e, o);
				if (reader != null)
				{
					e.AddValue(Licensing2.AssemblyIntegrity.DecodeString(2848), reader.GetColumn());
					e.AddValue(Licensing2.AssemblyIntegrity.DecodeString(2872), reader.GetLine());
				}
			}
		}

		internal class FormatVersionAttribute : System.Attribute
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public FormatVersionAttribute(ulong version)
			{
			}
		}

		[CipherWorker.FormatVersion(9223372036854775908uL)]
		internal class SettingEntry
		{
			/// <summary>
			/// Each entry holds a location kind, name, value and optional tag; location, value and
			/// tag each have a getter and a setter, while the name has only a getter.
			/// </summary>
			private CipherWorker.EntryKind location;

			private string name;

			private string value;

			private string tag;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public CipherWorker.EntryKind GetLocation()
			{
				return location;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetLocation(CipherWorker.EntryKind e)
			{
				location = e;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public string GetValue()
			{
				return value;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetValue(string e)
			{
				value = e;
			}

			public string Name
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return name;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public string GetTag()
			{
				return tag;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetTag(string e)
			{
				tag = e;
			}
		}

		internal partial class IniLine : System.IDisposable
		{
			/// <summary>
			/// Position counters for the current read, exposed through GetColumn and GetLine.
			/// </summary>
			private int column;

			private int line;

			private CipherWorker.EntryKind location;

			private TextReader reader;

			/// <summary>
			/// Exposed through HasPendingLine and SetPendingLine so other code can read and change
			/// it.
			/// </summary>
			private bool hasPendingLine;

			/// <summary>
			/// Name, value and tag text build up in separate builders; Name and GetValueText create
			/// a new string from them on every call.
			/// </summary>
			private StringBuilder nameBuilder;

			private StringBuilder valueBuilder;

			private StringBuilder tagBuilder;

			private CipherWorker.ParseState state;

			/// <summary>
			/// Separates a missing tag from an empty one; while it is false, GetTagText returns
			/// null even if tagBuilder holds text.
			/// </summary>
			private bool hasTag;

			private bool isEscaped;

			private bool trimLeading;

			private bool skipNext;

			/// <summary>
			/// Characters that split a line; ReadRecord sets this to ':' in colon mode.
			/// </summary>
			private char[] delimiters;

			private char[] trimChars;

			public string Name
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return nameBuilder.ToString();
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public string GetValueText()
			{
				return valueBuilder.ToString();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public CipherWorker.EntryKind GetLocation()
			{
				return location;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public string GetTagText()
			{
				// Checking the flag before the builder means a line without a tag yields null, not
				// "".
				if (!hasTag)
				{
					return null;
				}
				return tagBuilder.ToString();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public int GetColumn()
			{
				return column;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public int GetLine()
			{
				return line;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool HasPendingLine()
			{
				return hasPendingLine;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetPendingLine(bool e)
			{
				hasPendingLine = e;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public CipherWorker.ParseState GetState()
			{
				return state;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool IsTrimLeading()
			{
				return trimLeading;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetTrimLeading(bool e)
			{
				trimLeading = e;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool IsSkipNext()
			{
				return skipNext;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetSkipNext(bool e)
			{
				skipNext = e;
			}
		}
	}
}
