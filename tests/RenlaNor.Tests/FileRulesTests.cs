/*
 * Tests SuperFileName, which shows a file below the label file's folder as a relative name and
 * resolves it against wherever the label is. Also tests IniFile, which writes sections and keys to
 * a file and reads them back. Paths are built from the temp folder and the platform's separator,
 * so the expected names hold on any system.
 */
using System;
using System.IO;
using Beldator.Utilities;
using RenlaNor;
using Xunit;

namespace RenlaNor.Tests
{
    public class FileRulesTests
    {
        private static readonly string sep = Path.DirectorySeparatorChar.ToString();
        private static readonly string labelFile = Path.Combine(Path.GetTempPath(), "labels", "a.wdf");
        /// <summary>
        /// labelDir ends with the separator, so names below it are built by plain concatenation.
        /// </summary>
        private static readonly string labelDir = Path.GetDirectoryName(labelFile) + sep;

        [Fact]
        public void SuperFileNameKeepsFilesBelowTheLabelRelative()
        {
            var name = new SuperFileName(labelFile, labelDir + "img" + sep + "logo.png");
            // A file under the label's folder is shown relative, starting with "." and the
            // separator.
            Assert.Equal("." + sep + "img" + sep + "logo.png", name.GetShownName());

            // The label and its files moved together: the name follows the label.
            string moved = Path.Combine(Path.GetTempPath(), "moved", "a.wdf");
            // GetActualName resolves the relative part against the folder of the label path it is
            // given, not the one the name was made with.
            Assert.Equal(Path.GetDirectoryName(moved) + sep + "img" + sep + "logo.png", name.GetActualName(moved));
        }

        [Fact]
        public void SuperFileNameKeepsOtherNamesAsTheyAre()
        {
            string outside = Path.Combine(Path.GetTempPath(), "other", "logo.png");
            var name = new SuperFileName(labelFile, outside);
            // A file outside the label's folder keeps its full path, both shown and resolved.
            Assert.Equal(outside, name.GetShownName());
            Assert.Equal(outside, name.GetActualName(labelFile));

            // Without a label file nothing is made relative, and an ODBC string is no file.
            Assert.Equal(labelDir + "x.png", new SuperFileName(null, labelDir + "x.png").GetActualName(labelFile));
            Assert.Equal("DSN=Labels", new SuperFileName(labelFile, "DSN=Labels").GetActualName(labelFile));

            Assert.True(SuperFileName.Empty.IsEmpty);
            Assert.True(new SuperFileName(labelFile, null).IsEmpty);
            // Names differing only in case are expected to compare as equal.
            Assert.Equal(0, new SuperFileName(null, "A.PNG").CompareTo(new SuperFileName(null, "a.png")));
        }

        [Fact]
        public void IniFileReadsWhatItWrote()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                var ini = new IniFile(file);
                Assert.Null(ini.GetValueS("KP4300", "KP_SPEED"));
                Assert.Equal(-1, ini.GetValue("KP4300", "KP_SPEED", -1));

                ini.SetValue("KP4300", "KP_SPEED", 3);
                ini.SetValue("data.csv", "Col1", "Name Char Width 255");
                ini.SetValue("KP4300", "KP_DENSITY", 8);
                // The same section and key written in lower case replace the earlier value 3, as
                // the reread value of 4 shows.
                ini.SetValue("kp4300", "kp_speed", 4);

                // A new IniFile on the same path proves the values reached the file, not just
                // memory.
                ini = new IniFile(file);
                Assert.Equal(4, ini.GetValue("KP4300", "KP_SPEED", -1));
                Assert.Equal(8, ini.GetValue("KP4300", "KP_DENSITY", -1));
                Assert.Equal("Name Char Width 255", ini.GetValueS("data.csv", "Col1"));
                // A key of another section is not found, and a value that is no number gives the default.
                Assert.Equal(-1, ini.GetValue("data.csv", "KP_SPEED", -1));
                Assert.Equal(-1, ini.GetValue("data.csv", "Col1", -1));
                // Five lines are two section headers and three keys, so the lower-case write added
                // no line of its own.
                Assert.Equal(5, File.ReadAllLines(file).Length);
            }
            finally
            {
                // Deleted in finally so a failed assertion leaves no file in the temp folder.
                File.Delete(file);
            }
        }
    }
}
