using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Privifen.V7000.INI;
using Privifen.V7000.ITF;
using Privifen.V7000.StatsInterface;
using Xunit;

namespace Privifen.V7000.Tests
{
    public sealed class IniTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "privifen-ini-" + Guid.NewGuid().ToString("N"));

        public IniTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        private string WriteFile(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private static string Template(params string[] fields)
        {
            // Each field is "name,length,justify,sample".
            var lines = new List<string> { "[Template]", "NumFields=" + fields.Length, "Description=Score board" };
            for (int i = 0; i < fields.Length; i++)
            {
                string[] f = fields[i].Split(',');
                lines.AddRange(new[] { "[Field" + (i + 1) + "]", "Name=" + f[0], "Length=" + f[1], "Justify=" + f[2], "Sample_Text=" + f[3] });
            }
            return string.Join("\n", lines);
        }

        [Fact]
        public void IniFile_MatchesAnyCase_SkipsComments_Trims_AndWritesInPlace()
        {
            string path = WriteFile("rules.ini", "; comment", "[General]", ";Name=commented", "  Name  =\t Value one \t", "Bad=x1", "", "[other]", "Key=1");
            var ini = new IniFile(path);
            Assert.Equal("Value one", ini.ReadString("GENERAL", "name"));
            Assert.Equal("", ini.ReadString("General", "Missing"));
            Assert.Equal("def", ini.ReadString("Nowhere", "Name", "def"));
            Assert.Equal(1, ini.ReadInteger("OTHER", "KEY"));
            Assert.Equal(0, ini.ReadInteger("General", "Bad"));
            Assert.Equal(7, ini.ReadInteger("General", "Bad", 7));

            ini.Write("general", "NAME", "new");
            ini.Write("General", "Added", 5);
            ini.Write("New", "K", "v");
            ini.Write("other", "Key", null);
            Assert.Equal(new[] { "; comment", "[General]", ";Name=commented", "NAME=new", "Bad=x1", "Added=5", "", "[other]", "[New]", "K=v" },
                File.ReadAllLines(path));

            var missing = new IniFile(Path.Combine(dir, "missing.ini"));
            Assert.Equal("d", missing.ReadString("S", "K", "d"));
            Assert.Equal(3, missing.ReadInteger("S", "K", 3));
            missing.Write("S", "K", "v");
            Assert.Equal(new[] { "[S]", "K=v" }, File.ReadAllLines(missing.Filename));
        }

        [Fact]
        public void ItfReader_LoadsFindsEditsAndSaves()
        {
            string path = Path.Combine(dir, "a.itf");
            File.WriteAllText(path, Template("Home,3,Right,123", "T.Stats.1.Pts,2,l,ab", "T.Stats.1.Fouls,1,C,f", "T.Stats.2.Pts,2,R,cd"));
            var reader = new V7K_ITF_READER(path);

            Assert.Equal("Score board", reader.Description);
            Assert.Equal(new[] { "Home, 0, 3, Right, 123", "T.Stats.1.Pts, 3, 2, l, ab", "T.Stats.1.Fouls, 5, 1, C, f", "T.Stats.2.Pts, 6, 2, R, cd" },
                reader.Items.Select(i => i.ToString()));
            Assert.Equal(8, reader.Size);
            Assert.Same(reader.Items[0], reader.Find("hOME"));
            Assert.Throws<ArgumentException>(() => reader.Find("Away"));
            Assert.False(reader.TryFind("Away", out V7K_ITF_Item none));
            Assert.Null(none);
            Assert.Same(reader.Items[2], reader.Find("stats", 1, "FOULS"));
            Assert.Same(reader.Items[3], reader.Find("STATS", "2", "pts"));
            Assert.Equal(3, reader.GetTableRowSize("Stats"));
            Assert.Equal(new[] { "Home", "T.Stats.1.Pts", "T.Stats.1.Fouls", "T.Stats.2.Pts" }, reader.GetNameList());

            reader.Clear();
            reader.Add(new V7K_ITF_Item("A", 99, 2, "C", "x"));
            reader.AddRange(new[] { new V7K_ITF_Item("B", 3, "R", "y"), new V7K_ITF_Item("C", 1, "L", "z") });
            string[] expected = { "A, 0, 2, C, x", "B, 2, 3, R, y", "C, 5, 1, L, z" };
            Assert.Equal(expected, reader.Items.Select(i => i.ToString()));
            Assert.Same(reader.Items[1], reader.Find("b"));

            reader.Description = "Short";
            reader.Save();
            Assert.Equal("", new IniFile(path).ReadString("Field4", "Name"));
            var reloaded = new V7K_ITF_READER(path);
            Assert.Equal("Short", reloaded.Description);
            Assert.Equal(expected, reloaded.Items.Select(i => i.ToString()));

            string other = Path.Combine(dir, "b.itf");
            reader.Save(other);
            Assert.Equal(expected, new V7K_ITF_READER(other).Items.Select(i => i.ToString()));
        }

        [Fact]
        public void RtdBufBuilder_WritesJustifiedFieldsAndTracksChanges()
        {
            string path = Path.Combine(dir, "buf.itf");
            File.WriteAllText(path, Template("Left,4,Left,", "Right,4,right,", "Mid,5,center,"));
            var builder = new RtdBufBuilder(path);
            var events = new List<DataUpdateArgs>();
            builder.UpdateDataEvent += (s, e) => events.Add(e);
            Assert.Equal(new string(' ', 13), builder.ToString());
            Assert.False(builder.IsUpdated());

            builder["mid"] = "AB";
            Assert.Equal("         AB  ", builder.ToString());
            Assert.Equal(" AB  ", builder.GetUpdatedData());
            Assert.True(builder.IsDirty("Mid"));
            Assert.False(builder.IsDirty("Left"));
            Assert.Equal(new uint[] { 8, 8, 13 }, new[] { events[0].Offset, events[0].UpdatedStart, events[0].UpdatedEnd });
            Assert.Equal(" AB  ", events[0].Data);

            builder.UpdateData("123456", "LEFT");
            builder["Right"] = "7";
            Assert.Null(builder.UpdateData("x", "Nowhere"));
            Assert.Equal("1234   7 AB  ", builder.ToString());
            Assert.Equal(new uint[] { 0, 13 }, new[] { builder.UpdatedStart, builder.UpdatedEnd });
            Assert.Equal(3, events.Count);

            builder["Right"] = "7";
            Assert.Equal(3, events.Count);

            builder.ClearUpdate();
            Assert.False(builder.IsUpdated());
            Assert.False(builder.IsDirty("Left"));
            Assert.Equal("", builder.GetUpdatedData());
            Assert.Equal("   7", builder["right"]);

            builder.ForceUpdateAll();
            Assert.True(builder.IsUpdated());
            Assert.Equal("1234   7 AB  ", builder.GetUpdatedData());
            Assert.Equal(3, events.Count);

            builder.CheckForDataChange = false;
            builder["Right"] = "7";
            Assert.Equal(4, events.Count);
        }

        [Fact]
        public void StatsInterfaceIni_SaveThenLoad_AndMissingFileGivesDefaults()
        {
            string path = Path.Combine(dir, "stats.ini");
            var saved = new V7K_StatsInterfaceIni { Filename = path };
            saved.Configuration = new V7K_SII_Configuration { ComboBox1Label = "Away:", ComboBox2Label = "Us:", ComboBoxField = "Team", RequestCommand = 802 };
            saved.Formats = new[] { new V7K_SII_Format { Name = "Score", Fields = new[] {
                new V7K_SII_Format_Field { Name = "Home" }, new V7K_SII_Format_Field { Name = "Period", Optional = true } } } };
            saved.FieldParams = new[] { new V7K_SII_FieldParam { FieldIdentifier = "H", ControlSize = 3, ControlText = "Home, score", MaxFieldLength = 2 } };
            saved.Save();

            var loaded = new V7K_StatsInterfaceIni { Filename = path };
            loaded.Load();
            var c = loaded.Configuration;
            Assert.Equal(new object[] { "Away:", "Us:", "Team", 802 }, new object[] { c.ComboBox1Label, c.ComboBox2Label, c.ComboBoxField, c.RequestCommand });
            Assert.Equal("Score", Assert.Single(loaded.Formats).Name);
            Assert.Equal(new[] { "Home False", "Period True" }, loaded.Formats[0].Fields.Select(f => f.Name + " " + f.Optional));
            var p = Assert.Single(loaded.FieldParams);
            Assert.Equal(new object[] { "H", 3, "Home, score", 2 }, new object[] { p.FieldIdentifier, p.ControlSize, p.ControlText, p.MaxFieldLength });

            var defaults = new V7K_StatsInterfaceIni { Filename = Path.Combine(dir, "none.ini") };
            defaults.Load();
            c = defaults.Configuration;
            Assert.Equal(new object[] { "Guest:", "Home:", "", 801 }, new object[] { c.ComboBox1Label, c.ComboBox2Label, c.ComboBoxField, c.RequestCommand });
            Assert.Empty(defaults.Formats);
            Assert.Empty(defaults.FieldParams);
        }
    }
}
