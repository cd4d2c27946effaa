/*
 * Converts between tab-separated text rows and arrays of list records holding number, name and
 * position, in both directions, and declares a byte buffer entry with a last-used time and packet
 * length. Rows split on line breaks, columns on tabs.
 */
using System;
using System.Runtime.CompilerServices;

namespace Privifen.V7000.ERTD
{
    public static class ERTDListDataFactory
    {
        public static ERTDIntListDataRecord[] CreateDataRecords(string rawData)
        {
            if (rawData == null) throw new ArgumentNullException("rawData");

            var records = new System.Collections.Generic.List<ERTDIntListDataRecord>();

            // Turning CRLF into LF first lets both line-ending styles parse; Trim drops trailing
            // blank lines, though empty input still gives one record with an empty Number.
            string[] rows = rawData.Replace("\r\n", "\n").Trim().Split(new[] {'\n'});

            foreach (string row in rows)
            {
                string[] data = row.Split(new[] {'\t'});
                var record = new ERTDIntListDataRecord();
                // Missing columns stay unset, so "7\tAB" gives Number "7", Name "AB" and no
                // Position.
                if (data.Length > 0) record.Number = data[0].Trim();
                if (data.Length > 1) record.Name = data[1].Trim();
                if (data.Length > 2) record.Position = data[2].Trim();

                records.Add(record);
            }

            return records.ToArray();
        }

        public static string CreateDataRecordsFlatFile(ERTDIntListDataRecord[] records)
        {
            var sb = new System.Text.StringBuilder();
            foreach (ERTDIntListDataRecord record in records)
            {
                sb.Append(record.Number.ToString());
                // Columns are positional, so Position is written only after a Name.
                if (record.Name != null)
                {
                    sb.Append('\t');
                    sb.Append(record.Name.ToString());
                    if (record.Position != null)
                    {
                        sb.Append('\t');
                        sb.Append(record.Position.ToString());
                    }
                }
                sb.Append("\r\n");
            }

            return sb.ToString();
        }
    }

    class BufferItem
    {
        public System.Collections.Generic.List<byte> Data { get; set; }
        public DateTime LastUsedTime { get; set; }
        public int PacketLength { get; set; }

        public BufferItem(System.Collections.Generic.List<byte> data)
        {
            Data = data;
            // Creation time counts as the first use.
            LastUsedTime = DateTime.Now;
            PacketLength = 0;
        }
    }
}
