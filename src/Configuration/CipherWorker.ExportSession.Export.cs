using System;
using System.Collections;
using System.IO;

namespace Configuration {
    internal sealed partial class CipherWorker {
        internal sealed partial class ExportSession {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CipherWorker.ConfigSource BuildReport() {
                CipherWorker.ConfigSource source = new CipherWorker.ConfigSource();
                CipherWorker.ConfigWriter writer = new CipherWorker.ConfigWriter((String)LookupString(12018));

                String hashText = "";
                // The key bytes are fetched again on every loop step, both for the bound and for
                // the element, so the loop must not change the container in the meantime.
                for (Int32 index = 0; index < ((Array)GetContainerKey(this.Hasher)).Length; index++) {
                    hashText = (String)ConcatStrings(hashText,
                        ((Byte[])GetContainerKey(this.Hasher))[index].ToString((String)LookupString(1632)));
                }

                ApplyKeyInfo(writer, LookupString(8842), hashText, "");
                writer.SetValue((String)LookupString(10016), this.HasExpiry.ToString(), "");
                writer.SetValue((String)LookupString(10058),
                    (String)ConcatThreeStrings(
                        this.CreatedOn.Year.ToString((String)LookupString(1640)),
                        this.CreatedOn.Month.ToString((String)LookupString(1648)),
                        this.CreatedOn.Day.ToString((String)LookupString(1648))),
                    "");
                ApplyKeyInfo(writer, Licensing2.AssemblyIntegrity.DecodeString(11070), this.IsArchived.ToString(), "");
                ApplyKeyInfo(writer, Licensing2.AssemblyIntegrity.DecodeString(9860), this.IsEnabled.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9898), this.AllowsExport.ToString(), "");
                writer.SetValue((String)LookupString(9936), this.IsEncrypted.ToString(), "");
                writer.SetValue(Licensing2.AssemblyIntegrity.DecodeString(9978), this.IsRestricted.ToString(), "");
                writer.SetValue((String)LookupString(11120), this.IsLocked.ToString(), "");
                writer.SetValue((String)LookupString(11174), this.Kind.ToString(), "");
                ApplyKeyInfo(writer, LookupString(11224), this.ItemLimit.ToString(), "");
                ApplyKeyInfo(writer, Licensing2.AssemblyIntegrity.DecodeString(10856), this.IsDeleted.ToString(), "");

                // The hash is recomputed on every call and overwrites HashBytes, so after
                // BuildReport the field always matches the value written into this report.
                this.HashBytes = new CipherWorker.HashProvider().ComputeHash();
                ApplyKeyInfo(writer, LookupString(12054), ToBase64(this.HashBytes), "");
                writer.SetValue((String)LookupString(10918), this.IsHidden.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10990), this.IsBeta.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10546), this.MajorVersion.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10594), this.Revision.ToString(), "");

                MemoryStream documentStream = new MemoryStream();
                StreamWriter documentWriter = new StreamWriter(documentStream);
                WriteTo(this.Document, documentWriter);
                // The writer is not flushed before the stream is copied, so any text still
                // buffered in the StreamWriter is left out of the bytes captured here.
                Byte[] documentBytes = (Byte[])StreamToArray(documentStream);
                String documentText = "";
                // Each byte is rendered with the same format key used for the hash digits, so the
                // document is stored as text and the caller never needs to know the writer's
                // encoding.
                for (Int32 byteIndex = 0; byteIndex < documentBytes.Length; byteIndex++) {
                    documentText = (String)ConcatStrings(documentText,
                        documentBytes[byteIndex].ToString(Licensing2.AssemblyIntegrity.DecodeString(1632)));
                }
                // The writer and stream are closed only after the byte copy, because closing the
                // writer first would also close the memory stream it wraps.
                documentWriter.Close();
                CloseStream(documentStream);

                writer.SetValue(Licensing2.AssemblyIntegrity.DecodeString(12102), documentText, "");
                writer.SetValue(Licensing2.AssemblyIntegrity.DecodeString(11974), this.Licensee, "");

                String attributesText = "";
                // Entries are read in the dictionary's own enumeration order, so two reports built
                // from the same attributes can list them in a different order.
                IDictionaryEnumerator enumerator = this.Attributes.GetEnumerator();
                while (enumerator.MoveNext()) {
                    // Each entry adds key, separator, value, separator. The separator is also
                    // replaced inside keys and values, so the joined text can be split apart again
                    // without ambiguity.
                    String[] parts = new String[5];
                    parts[0] = attributesText;
                    parts[1] = (String)ReplaceText(
                        GetEnumeratorKey(enumerator).ToString().Replace((String)LookupString(9006),
                            (String)LookupString(9012)), LookupString(2460), LookupString(9028));
                    parts[2] = (String)LookupString(2460);
                    parts[3] = (String)ReplaceText(
                        ReplaceText(GetEnumeratorValue(enumerator).ToString(),
                            Licensing2.AssemblyIntegrity.DecodeString(9006), LookupString(9012)),
                        LookupString(2460), LookupString(9028));
                    parts[4] = (String)LookupString(2460);
                    attributesText = (String)JoinStrings(parts);
                }

                // This replacement runs after the loop over the whole joined text, so it also
                // affects separators added inside the loop if they contain the target text.
                attributesText = attributesText.Replace((String)LookupString(9044),
                    Licensing2.AssemblyIntegrity.DecodeString(9050));
                writer.SetValue((String)LookupString(9056), attributesText, "");
                // The writer is appended only after every value is set, so the source returned to
                // the caller already holds the complete record.
                source.GetSink().Append(writer);
                return source;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Byte[] ExportCompressedBytes() {
                CipherWorker.ConfigSource source = CreateSource(false, false);
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                WriteTo(source, writer);
                CipherWorker worker = new CipherWorker();
                // This is the only export that calls TransformStream directly instead of going
                // through InvokeTransform.
                return worker.TransformStream(stream, true);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Byte[] ExportSignedBytes() {
                // Only this export saves through source.Save instead of WriteTo. The two flags
                // passed to CreateSource are the only thing that differs between the compressed,
                // signed and plain forms.
                CipherWorker.ConfigSource source = CreateSource(true, false);
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                source.Save(writer);
                CipherWorker worker = new CipherWorker();
                return (Byte[])InvokeTransform(worker, stream, true);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Byte[] ExportPlainBytes() {
                CipherWorker.ConfigSource source = CreateSource(false, true);
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                WriteTo(source, writer);
                CipherWorker worker = new CipherWorker();
                return (Byte[])InvokeTransform(worker, stream, true);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Byte[] ExportReportBytes() {
                CipherWorker.ConfigSource source = BuildReport();
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                WriteTo(source, writer);
                CipherWorker worker = new CipherWorker();
                return (Byte[])InvokeTransform(worker, stream, true);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static Byte[] ExportDocumentBytes(CipherWorker.ConfigSource source) {
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                source.Save(writer);
                CipherWorker worker = new CipherWorker();
                return (Byte[])InvokeTransform(worker, stream, true);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SaveToFile(String fileName) {
                // The report bytes are wrapped with the key data before anything is written, so
                // the file never holds the bare report.
                Byte[] data = ExportReportBytes();
                data = EncodeWithKey(data);
                // FileMode.Create truncates an existing file. If building or encoding throws, the
                // file is never opened and the old contents stay as they were.
                FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                WriteStream(file, data, 0, data.Length);
                CloseStream(file);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Byte[] EncodeWithKey(Byte[] data) {
                CipherWorker.ConfigSource source = new CipherWorker.ConfigSource();
                CipherWorker.ConfigWriter writer =
                    new CipherWorker.ConfigWriter(Licensing2.AssemblyIntegrity.DecodeString(12142));
                ApplyKeyInfo(writer, LookupString(12190), ToBase64(data), "");
                // The encoded payload and the key bytes sit side by side in the same wrapper
                // document, and the whole wrapper goes through TransformStream with false instead
                // of true.
                ApplyKeyInfo(writer, Licensing2.AssemblyIntegrity.DecodeString(12220), ToBase64(this.KeyBytes), "");
                ((CipherWorker.IReportSink)GetStreamBytes(source)).Append(writer);
                MemoryStream stream = new MemoryStream();
                StreamWriter streamWriter = new StreamWriter(stream);
                WriteTo(source, streamWriter);
                CipherWorker worker = new CipherWorker();
                return worker.TransformStream(stream, false);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void WriteBytesToFile(String fileName) {
                Byte[] data = ExportCompressedBytes();
                FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                // This writes through FileStream.Write directly, and the stream is not closed if
                // Write throws.
                file.Write(data, 0, data.Length);
                CloseStream(file);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public String GetRelativePath(String basePath, String path) {
                String result;
                try {
                    // Both sides are upper-cased and given the same trailing text before matching,
                    // so the test ignores case and a folder name cannot match just the start of a
                    // longer sibling name.
                    if (IndexOfText(
                            String.Concat(
                                Path.GetDirectoryName((String)ReplaceText(
                                    path.Replace((String)LookupString(12258), ""),
                                    Licensing2.AssemblyIntegrity.DecodeString(12264), "")).ToUpper(),
                                Licensing2.AssemblyIntegrity.DecodeString(12270)),
                            ToUpperText(ConcatStrings(GetBaseDirectory(basePath), LookupString(12270)))) >= 0)
                        result = path.Substring(GetLength(GetBaseDirectory(basePath))).Trim(new Char[] { '\\' });
                    else
                        result = path;
                }
                catch {
                    // Any failure, including a null path or a path rejected by GetDirectoryName,
                    // returns the input unchanged rather than throwing.
                    result = path;
                }

                return result;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public String NormalizePath(String basePath, String path) {
                String result;
                try {
                    // A path starting with '<' is returned untouched and never joined to the base
                    // folder.
                    if (path != null && GetLength(path) > 0 && GetCharAt(path, 0) == '<')
                        result = path;
                    else if (FileExists(ReplaceText(
                            ReplaceText(path, LookupString(12258), ""),
                            LookupString(12264), "")))
                        result = path;
                    else
                        result = (String)ConcatWithSeparator(GetBaseDirectory(basePath), (Object)'\\', path);
                }
                catch {
                    result = path;
                }

                return result;
            }
        }
    }
}
