/*
 * Reads INI-style tokens from an IniSection reader into a ConfigDocument of named ConfigNode
 * sections, and writes that document back out as text. Parsing walks the reader one token at a
 * time. Comments seen before any section header go into a separate line list, while later comments
 * and key/value tokens attach to the current section node. Writing replays that order: the leading
 * comment lines first, then each section header followed by its tokens, all through an
 * IndentingWriter that is finished at the end. A companion exception adds column and line to its
 * message when its section field is set.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal sealed partial class CryptoHelper
    {
        internal sealed partial class CipherStream
        {
            #region CONSTRUCTORS
            /// <summary>
            /// Builds a document by consuming every token from the given reader. The reader is then
            /// closed, so it cannot be read again afterwards. Both collections are created before
            /// ParseSection runs because it fills both of them.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CipherStream(IniSection section)
            {
                Initialize();
                entries = new ConfigDocument();
                lines = new ArrayList();
                ParseSection(section);
            }

            /// <summary>
            /// Creates an empty document with no leading comment lines and no sections. It can then
            /// be filled through Properties and written with Save or WriteTo.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CipherStream()
            {
                Bootstrap.Launcher.DoNothing();
                entries = new ConfigDocument();
                lines = new ArrayList();
            }

            /// <summary>
            /// The runtime runs this once, before the first instance is created or any static
            /// member is used.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static CipherStream()
            {
                Bootstrap.Resources.ResourceLoader.EnsureHandlerRegistered();
            }
            #endregion

            /// <summary>
            /// Returns the field itself, so changes made through this property show up in the next
            /// WriteTo.
            /// </summary>
            public ConfigDocument Properties
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return entries; }
            }

            #region FILE MANIPULATIONS
            /// <summary>
            /// Creates or overwrites the file at the path and writes the whole document to it with
            /// StreamWriter's default encoding.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Save(string path)
            {
                StreamWriter writer = new StreamWriter(path);
                try
                {
                    WriteTo(writer);
                }
                finally
                {
                    // Closing the writer also flushes and releases the file, even when WriteTo
                    // throws.
                    CloseWriter(writer);
                }
            }

            /// <summary>
            /// Emits the document in three passes. First come the comment lines collected before
            /// the first header. Next comes each section, with its header comment and then its
            /// tokens in stored order. Last, Finish is called on the indenting writer.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteTo(TextWriter writer)
            {
                IndentingWriter output = new IndentingWriter(writer);

                // The leading lines are walked with a raw enumerator so that the finally block can
                // dispose it when the enumerator type supports IDisposable.
                IEnumerator enumerator = lines.GetEnumerator();
                try
                {
                    while (HasNextLine(enumerator))
                    {
                        string line = (string)GetCurrent(enumerator);
                        WriteLine(output, line);
                    }
                }
                finally
                {
                    // The as-cast yields null when the enumerator is not disposable, so nothing is
                    // disposed in that case, just as a foreach loop behaves.
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                        DisposeResource(disposable);
                }

                // The count is read again on every pass rather than cached once before the loop.
                for (int entryIndex = 0; entryIndex < GetEntryCount(entries); entryIndex++)
                {
                    ConfigNode node = (ConfigNode)GetEntryAt(entries, entryIndex);
                    // Each header and its comment are written before any of its tokens, so a
                    // section that holds no tokens still appears as a bare header.
                    WriteEntry(output, GetEntryName(node), node.GetComment());
                    for (int valueIndex = 0; valueIndex < GetValueCount(node); valueIndex++)
                    {
                        IniToken token = (IniToken)GetValueAt(node, valueIndex);
                        // Only value and comment tokens produce output. A token of any other kind
                        // is passed over without writing anything.
                        switch (GetTokenKind(token))
                        {
                            case IniTokenKind.Value:
                                WriteEntryLine(output, GetTokenName(token), GetTokenValue(token), GetTokenData(token));
                                break;
                            case IniTokenKind.Comment:
                                output.WriteComment(token.GetComment());
                                break;
                        }
                    }
                }

                // Finish is called once, only after every section and token has been handed to the
                // indenting writer.
                FinishWriting(output);
            }
            #endregion

            #region PRIVATE METHODS
            /// <summary>
            /// Consumes tokens until the reader has no more, building a section node each time a
            /// header appears. For example, suppose the input is a comment, then header A with key
            /// k, then a second header A. The result is one leading comment line and a single node
            /// A. The second header removes the first node, so k is gone.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ParseSection(IniSection section)
            {
                MarkSectionDirty(section, false);
                // Stays false until the first header. It decides where comments go and whether
                // value tokens are kept at all.
                bool inSection = false;
                ConfigNode node = null;

                // The loop body runs once for each token that ReadNext reports, and the loop ends
                // when ReadNext returns false.
                while (IsSectionEmpty(section))
                {
                    switch (section.GetTokenKind())
                    {
                        case IniTokenKind.Value:
                            // Key/value tokens are attached to the most recent section node, so
                            // their order within a section matches the input order. Before the
                            // first header there is no node, and the token is passed over.
                            if (inSection)
                                SetEntryDetails(node, GetSectionName(section), GetSectionBody(section), GetSectionValue(section));
                            break;
                        case IniTokenKind.Section:
                            inSection = true;
                            // A repeated section name replaces the earlier node. The old node is
                            // removed before the new one is appended, so the later section wins
                            // and moves to the end of the order.
                            if (FindEntry(entries, GetSectionName(section)) != null)
                                AddEntry(entries, GetSectionName(section));
                            // The new node takes the header name and the comment the reader holds
                            // for that header. It becomes the target for the tokens that follow.
                            node = new ConfigNode((string)GetSectionName(section), (string)GetSectionValue(section));
                            entries.Add(node);
                            break;
                        case IniTokenKind.Comment:
                            // After a header, comments join the current node in input order.
                            // Before any header, they are kept in lines and written ahead of all
                            // sections.
                            if (inSection)
                                SetEntryValue(node, section.GetComment());
                            else
                                lines.Add(GetSectionValue(section));
                            break;
                    }
                }

                // Closes the reader once its last token has been read.
                CloseSection(section);
            }

            /// <summary>
            /// Wraps a text reader in a new IniSection set up for one of three input styles.
            /// Default keeps the reader's own settings. ColonSeparated clears the open flag and
            /// uses ':' as the only separator. Restricted clears the open flag and sets the hidden
            /// flag. Any other state value gets the default settings.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private IniSection ReadSection(TextReader reader, IniParseState state)
            {
                IniSection section = new IniSection(reader);
                switch (state)
                {
                    case IniParseState.Default:
                        break;
                    case IniParseState.ColonSeparated:
                        SetSectionOpen(section, false);
                        section.SetSeparators(new char[] { ':' });
                        break;
                    case IniParseState.Restricted:
                        SetSectionOpen(section, false);
                        SetSectionHidden(section, true);
                        break;
                }
                return section;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void Initialize()
            {
                Bootstrap.Launcher.DoNothing();
            }

            /// <summary>
            /// Each helper below takes object parameters, casts them to the concrete type and
            /// forwards one call. Passing the wrong type fails with InvalidCastException at the
            /// cast.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetCurrent(object enumerator)
            {
                return ((IEnumerator)enumerator).Current;
            }

            /// <summary>
            /// Leading comment lines are written with WriteComment, the same call used for comment
            /// tokens inside sections.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void WriteLine(object writer, object line)
            {
                ((IndentingWriter)writer).WriteComment((string)line);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool HasNextLine(object enumerator)
            {
                return ((IEnumerator)enumerator).MoveNext();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DisposeResource(object resource)
            {
                ((IDisposable)resource).Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetEntryAt(object document, int index)
            {
                return ((ConfigDocument)document).GetNode(index);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetEntryName(object node)
            {
                return ((ConfigNode)node).Name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void WriteEntry(object writer, object name, object comment)
            {
                ((IndentingWriter)writer).WriteSection((string)name, (string)comment);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetValueAt(object node, int index)
            {
                return ((ConfigNode)node).GetToken(index);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static IniTokenKind GetTokenKind(object token)
            {
                return ((IniToken)token).GetKind();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetTokenName(object token)
            {
                return ((IniToken)token).Name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetTokenValue(object token)
            {
                return ((IniToken)token).GetValue();
            }

            /// <summary>
            /// Returns the token's comment, which WriteTo passes as the trailing comment of a
            /// key/value line.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetTokenData(object token)
            {
                return ((IniToken)token).GetComment();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void WriteEntryLine(object writer, object name, object value, object comment)
            {
                ((IndentingWriter)writer).WriteValue((string)name, (string)value, (string)comment);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetValueCount(object node)
            {
                return ((ConfigNode)node).GetTokenCount();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetEntryCount(object document)
            {
                return ((ConfigDocument)document).Count;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void FinishWriting(object writer)
            {
                ((IndentingWriter)writer).Finish();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void CloseWriter(object writer)
            {
                ((TextWriter)writer).Close();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void MarkSectionDirty(object section, bool value)
            {
                ((IniSection)section).SetDirty(value);
            }

            /// <summary>
            /// Returns the reader's current comment text. ParseSection uses it both as a new node's
            /// header comment and as a leading comment line.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetSectionValue(object section)
            {
                return ((IniSection)section).GetComment();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetEntryValue(object node, object comment)
            {
                ((ConfigNode)node).AppendComment((string)comment);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetSectionName(object section)
            {
                return ((IniSection)section).Name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object FindEntry(object document, object name)
            {
                return ((ConfigDocument)document).Find((string)name);
            }

            /// <summary>
            /// Removes the named section from the document. ParseSection calls this only when a
            /// section of that name already exists.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void AddEntry(object document, object name)
            {
                ((ConfigDocument)document).Remove((string)name);
            }

            /// <summary>
            /// Returns the reader's current value, which becomes the value of a key/value token.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetSectionBody(object section)
            {
                return ((IniSection)section).GetValue();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetEntryDetails(object node, object name, object value, object comment)
            {
                ((ConfigNode)node).AddToken((string)name, (string)value, (string)comment);
            }

            /// <summary>
            /// Returns whether ReadNext advanced to another token. True means a token is available,
            /// not that the section is empty.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsSectionEmpty(object section)
            {
                return ((IniSection)section).ReadNext();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void CloseSection(object section)
            {
                ((IniSection)section).Close();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetSectionOpen(object section, bool value)
            {
                ((IniSection)section).SetOpen(value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetSectionHidden(object section, bool value)
            {
                ((IniSection)section).SetHidden(value);
            }
            #endregion
        }

        [Serializable]
        internal sealed partial class IniFormatException : SystemException
        {
            #region PRIVATE DATA
            /// <summary>
            /// Reader whose position Line and Column report. When it is null, both report 0 and
            /// Message falls back to the base message.
            /// </summary>
            private IniSection section;
            /// <summary>
            /// Starts as an empty string. The parameterless constructor replaces it with the result
            /// of DecodeString, while the two-argument constructor keeps the empty default.
            /// </summary>
            private string source = "";
            #endregion

            #region PROPERTIES
            /// <summary>
            /// Line comes from the reader through GetSectionLine, while Column asks the reader
            /// directly. Both give 0 when there is no reader.
            /// </summary>
            public int Line
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (section != null)
                        return GetSectionLine(section);
                    return 0;
                }
            }

            public int Column
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (section != null)
                        return section.GetColumn();
                    return 0;
                }
            }

            /// <summary>
            /// With a reader present, the message is built from a resource format string. The
            /// arguments are passed in this order: base message, column, line. Formatting uses the
            /// invariant culture, so the numbers do not depend on the current locale.
            /// </summary>
            public override string Message
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (section == null)
                        return base.Message;

                    CultureInfo culture = CultureInfo.InvariantCulture;
                    object format = GetResourceString(2736);
                    return (string)FormatMessage(culture, format, new object[] { base.Message, Column, Line });
                }
            }
            #endregion

            /// <summary>
            /// Uses SystemException's default message and sets source. Neither constructor sets the
            /// section field.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public IniFormatException()
                : base()
            {
                EnsureInitialized();
                source = Licensing2.AssemblyIntegrity.DecodeString(2802);
            }

            /// <summary>
            /// Keeps the caller's message and inner exception, and source stays the empty string.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public IniFormatException(string message, Exception innerException)
                : base(message, innerException)
            {
                EnsureInitialized();
            }
        }
    }
}
