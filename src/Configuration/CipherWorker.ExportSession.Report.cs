/*
 * Builds a license-and-settings report as a ConfigSource with three named sections, each filled
 * from an ExportSession's fields and then handed to the source. WriteReport creates one
 * ConfigWriter per section, writes a key and its value's text for every entry, and passes the
 * finished writer on before starting the next section. Each section goes in by a different path:
 * the source's sink, a cast to IReportSink, or AddKeyInfo. Two flags only choose how the Hasher
 * entry is written. The attribute dictionary is flattened into a single delimited string, and
 * dates are written as year, month and day pieces joined together.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Licensing2;

namespace Configuration
{
    internal sealed partial class CipherWorker
    {
        internal sealed partial class ExportSession
        {
            /// <summary>
            /// Fills the sections in a fixed order and returns the source that holds them. Keys go
            /// in through either ApplyKeyInfo or writer.SetValue, and both get the key, the value's
            /// text and an empty third argument. Most values come from calling ToString on the
            /// session's fields, so a field that is null would throw here before anything is
            /// returned. NoInlining keeps this method as its own stack frame rather than letting
            /// the JIT fold it into callers.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ConfigSource WriteReport(bool hexHash, bool namedHash)
            {
                // The source is created first and receives each section as it finishes; the same
                // instance is returned at the end.
                var source = new ConfigSource();
                // First section. Its name and every key come from lookups by numeric id.
                var writer = new ConfigWriter((string)LookupString(5814));
                ApplyKeyInfo(writer, LookupString(5850), Field01.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(5912), Field02.ToString(), "");
                ApplyKeyInfo(writer, LookupString(5968), Field03.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(6018), IsProcessed.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6050), Field04.ToString(), "");
                writer.SetValue((string)LookupString(6090), FirstBuffer.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(6126), SecondBuffer.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6146), ThirdBuffer.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6166), Field05.ToString(), "");
                // This key and the next are written with an empty value, not a field.
                ApplyKeyInfo(writer, LookupString(6194), "", "");
                ApplyKeyInfo(writer, LookupString(6262), "", "");
                writer.SetValue((string)LookupString(6342), Field06.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(6384), Field07.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(6424), Field08.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6468), Field09.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(6506), Field10.ToString(), "");
                writer.SetValue((string)LookupString(6580), Field11.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6630), Field12.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6668), Field13.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6714), Field14.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(6750), Field15.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6788), Field16.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6834), Field17.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6872), Field18.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(6908), Field19.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(6950), Field20.ToString(), "");
                ApplyKeyInfo(writer, LookupString(6988), Field21.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7032), Field22.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7064), Field23.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7096), Field24.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(7172), Field25.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7236), Field26.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7286), Field27.ToString(), "");
                writer.SetValue((string)LookupString(7350), Field28.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7414), Field29.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7484), Field30.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(7542), Field31.ToString(), "");
                writer.SetValue((string)LookupString(7588), Field32.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(7656), Field33.ToString(), "");
                writer.SetValue((string)LookupString(7736), Field34.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(7832), Field35.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(7918), Field36.ToString(), "");
                ApplyKeyInfo(writer, LookupString(7970), Field37.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8022), Field38.ToString(), "");
                // This key and the next take fixed looked-up strings as values, so they don't
                // change with the session's state.
                ApplyKeyInfo(writer, LookupString(8084), AssemblyIntegrity.DecodeString(8146), "");
                ApplyKeyInfo(writer, LookupString(8160), LookupString(8216), "");
                ApplyKeyInfo(writer, LookupString(8228), Field39.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(8320), Field40.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8390), Field41.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8444), Field42.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8470), Field43.ToString(), "");
                writer.SetValue((string)LookupString(8510), Field44.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8550), FourthBuffer.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8618), FifthBuffer.ToString(), "");
                writer.SetValue((string)LookupString(8668), Field45.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8742), Field46.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8802), Field47.ToString(), "");
                // hexHash takes precedence. namedHash only matters when hexHash is false, and with
                // both false the Hasher's own ToString is used. All three branches write under the
                // text for id 8842.
                if (hexHash)
                {
                    // Starts empty so that a zero-length key gives an empty value.
                    string hashText = "";
                    // GetContainerKey is called again on every loop test and every append, so its
                    // bytes must stay the same across calls for the text to be consistent. A
                    // 16-byte key runs the loop 16 times, appending one formatted piece per byte.
                    for (int index = 0; index < ((byte[])GetContainerKey(Hasher)).Length; index++)
                    {
                        hashText = (string)ConcatStrings(hashText, ((byte[])GetContainerKey(Hasher))[index].ToString((string)LookupString(1632)));
                    }
                    ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(8842), hashText, "");
                }
                else if (namedHash)
                {
                    // Writes the container's name instead of its key bytes.
                    ApplyKeyInfo(writer, LookupString(8842), GetContainerName(Hasher), "");
                }
                else
                {
                    ApplyKeyInfo(writer, LookupString(8842), Hasher.ToString(), "");
                }
                ApplyKeyInfo(writer, LookupString(8864), Field48.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(8906), Field49.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8934), Field50.ToString(), "");
                ApplyKeyInfo(writer, LookupString(8968), Field51.ToString(), "");
                // Accumulates every attribute entry into one string. If Attributes is empty the
                // loop never runs and the text stays empty.
                string attributeText = "";
                // Entries come out in whatever order the dictionary's enumerator yields, which
                // isn't necessarily insertion order.
                IDictionaryEnumerator enumerator = Attributes.GetEnumerator();
                while (MoveNextEntry(enumerator))
                {
                    // Each pass joins five pieces: the text so far, the key, a delimiter, the
                    // value and a delimiter. With entries A and B the result is A-key, delim,
                    // A-value, delim, B-key, delim, B-value, delim.
                    string[] parts = new string[5];
                    parts[0] = attributeText;
                    // Before joining, the key has id 9006 text replaced by id 9012 text and id
                    // 2460 text replaced by id 9028 text. Id 2460 is also the delimiter's id, so a
                    // key holding it doesn't split its entry.
                    parts[1] = (string)ReplaceText(enumerator.Key.ToString().Replace((string)LookupString(9006), (string)LookupString(9012)), LookupString(2460), LookupString(9028));
                    parts[2] = AssemblyIntegrity.DecodeString(2460);
                    // The value goes through the same two replacements as the key.
                    parts[3] = (string)ReplaceText(ReplaceText(GetEnumeratorValue(enumerator).ToString(), AssemblyIntegrity.DecodeString(9006), LookupString(9012)), AssemblyIntegrity.DecodeString(2460), LookupString(9028));
                    parts[4] = (string)LookupString(2460);
                    attributeText = (string)JoinStrings(parts);
                }
                // A last replacement runs over the whole joined text, delimiters included, after
                // all entries are appended.
                attributeText = (string)ReplaceText(attributeText, LookupString(9044), LookupString(9050));
                ApplyKeyInfo(writer, LookupString(9056), attributeText, "");
                ApplyKeyInfo(writer, LookupString(9114), Field52.ToString(), "");
                // The first section is passed to the sink from source.GetSink() before writer is
                // reused, so this call must stay ahead of the next assignment.
                AddKeyInfo(source.GetSink(), writer);

                // Second section, starting on a fresh writer.
                writer = new ConfigWriter((string)LookupString(9178));
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(9208), Field53.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9258), Field54.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(9308), Field55.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9360), Field56.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9412), Field57.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9474), Field58.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9542), Field59.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(9606), Field60.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9672), Field61.ToString(), "");
                // Field62 is written again later under a second key.
                ApplyKeyInfo(writer, LookupString(9758), Field62.ToString(), "");
                // This key always carries the text of false, whatever the session holds.
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(9816), false.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(9860), IsEnabled.ToString(), "");
                ApplyKeyInfo(writer, LookupString(9898), AllowsExport.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(9936), IsEncrypted.ToString(), "");
                writer.SetValue((string)LookupString(9978), Field63.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(10016), Field62.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10058), ConcatThreeStrings(ReferenceDate.Year.ToString((string)LookupString(1640)), ReferenceDate.Month.ToString((string)LookupString(1648)), ReferenceDate.Day.ToString(AssemblyIntegrity.DecodeString(1648))), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(10118), Field64.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10166), Field65.ToString(), "");
                writer.SetValue((string)LookupString(10222), Field66.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10296), Field67.ToString(), "");
                writer.SetValue((string)LookupString(10340), Field68.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(10384), Field69.ToString(), "");
                writer.SetValue(AssemblyIntegrity.DecodeString(10426), Field70.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(10478), Field71.ToString(), "");
                writer.SetValue((string)LookupString(10546), MajorVersion.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(10594), Revision.ToString(), "");
                // Same date pieces as above, built one at a time and joined with string.Concat.
                int year = ReferenceDate.Year;
                string yearText = year.ToString((string)LookupString(1640));
                int month = ReferenceDate.Month;
                string monthText = month.ToString((string)LookupString(1648));
                int day = ReferenceDate.Day;
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(10652), string.Concat(yearText, monthText, day.ToString((string)LookupString(1648))), "");
                ApplyKeyInfo(writer, LookupString(10696), Field72.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10770), Field73.ToString(), "");
                writer.SetValue((string)LookupString(10856), IsDeleted.ToString(), "");
                ApplyKeyInfo(writer, LookupString(10918), IsHidden.ToString(), "");
                writer.SetValue((string)LookupString(10990), IsBeta.ToString(), "");
                ApplyKeyInfo(writer, LookupString(11070), IsArchived.ToString(), "");
                ApplyKeyInfo(writer, LookupString(11120), IsLocked.ToString(), "");
                writer.SetValue((string)LookupString(11174), Kind.ToString(), "");
                ApplyKeyInfo(writer, LookupString(11224), ItemLimit.ToString(), "");
                ApplyKeyInfo(writer, LookupString(11274), HasExpiry.ToString(), "");
                // CreatedOn is written in the same year-month-day form. The section is then
                // submitted by casting GetStreamBytes(source) to IReportSink, and that cast throws
                // InvalidCastException if the object doesn't implement the interface.
                ApplyKeyInfo(writer, LookupString(11338), ConcatThreeStrings(CreatedOn.Year.ToString((string)LookupString(1640)), CreatedOn.Month.ToString((string)LookupString(1648)), CreatedOn.Day.ToString((string)LookupString(1648))), "");
                ((IReportSink)GetStreamBytes(source)).Submit(writer);

                // Third and last section.
                writer = new ConfigWriter((string)LookupString(11388));
                ApplyKeyInfo(writer, LookupString(11406), Field74.ToString(), "");
                writer.SetValue((string)LookupString(11440), Field75.ToString(), "");
                ApplyKeyInfo(writer, LookupString(11482), Field76.ToString(), "");
                ApplyKeyInfo(writer, LookupString(11532), Field77.ToString(), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(11572), Field78.ToString(), "");
                // Written with an empty value, like the two keys near the start of the first
                // section.
                ApplyKeyInfo(writer, LookupString(11622), "", "");
                ApplyKeyInfo(writer, LookupString(11694), Field79.ToString(), "");
                writer.SetValue((string)LookupString(11746), Field80.ToString(), "");
                writer.SetValue((string)LookupString(11794), Field81.ToString(), "");
                // The ColorToObject result is cast to string for SetValue, so a result that isn't
                // a string would throw InvalidCastException here. The next line passes it to
                // ApplyKeyInfo uncast.
                writer.SetValue((string)LookupString(11858), (string)ColorToObject(PrimaryColor), "");
                ApplyKeyInfo(writer, LookupString(11918), ColorToObject(SecondaryColor), "");
                ApplyKeyInfo(writer, AssemblyIntegrity.DecodeString(11974), Licensee.ToString(), "");
                // The third section is added through AddKeyInfo, a different route from the sink
                // used for the first.
                AddKeyInfo(GetStreamBytes(source), writer);
                // The caller receives all three sections in the order they were written.
                return source;
            }
        }
    }
}
