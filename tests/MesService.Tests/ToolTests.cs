/*
 * Checks the helpers in the tool namespace. YwFile's extension, text, byte, copy and tree-delete
 * functions run on a temp folder. YwDict is checked for null keys, replacement, removal and
 * clearing, and filterEmoji for keeping ordinary text while dropping emoji.
 */
using System.Collections.Generic;
using System.IO;
using com.rallarex.working.tool;
using Xunit;

namespace MesService.Tests
{
    public class ToolTests
    {
        [Fact]
        public void YwFileHandlesExtensionsCopiesTextAndTrees()
        {
            string dir = TestConf.NewFolder();
            // The extension comes back in lower case and without the dot; a name with no dot gives
            // an empty string.
            Assert.Equal("txt", YwFile.GetFileExt(Path.Combine(dir, "Report.TXT")));
            Assert.Equal("", YwFile.GetFileExt("noext"));

            string file = Path.Combine(dir, "a.txt");
            YwFile.WriteText(file, "first\nsecond");
            // A true third argument appends instead of overwriting, and ReadLine returns only the
            // first line.
            YwFile.WriteText(file, "\nthird", true);
            Assert.Equal("first", YwFile.ReadLine(file));
            Assert.Equal("first\nsecond\nthird", File.ReadAllText(file));
            YwFile.WriteText(file, "over");
            Assert.Equal(new byte[] { (byte)'o', (byte)'v', (byte)'e', (byte)'r' }, YwFile.GetFileData(file));
            // A missing file gives null rather than an exception.
            Assert.Null(YwFile.GetFileData(Path.Combine(dir, "missing")));

            // The copy is placed in the same folder with a .tif ending, even though the source is
            // a .txt file.
            string copy = YwFile.CopyFile(file);
            Assert.Equal(dir, Path.GetDirectoryName(copy));
            Assert.EndsWith(".tif", copy);
            Assert.Equal("over", File.ReadAllText(copy));

            Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
            File.WriteAllText(Path.Combine(dir, "sub", "deeper", "x.txt"), "x");
            // DelectDir removes the folder together with its nested subfolders and files.
            YwFile.DelectDir(dir);
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void YwDictIgnoresNullKeysAndReplacesRemovesAndCleans()
        {
            YwDict<string, string> dict = new YwDict<string, string>();
            // A null key is ignored by Put and gives null from Get and Remove without throwing.
            dict.Put(null, "x");
            Assert.Null(dict.Get(null));
            Assert.Null(dict.Remove(null));

            dict.Put("k", "1");
            dict.Put("k", "2");
            dict.Put("j", "3");
            Assert.Equal("2", dict.Get("k"));
            // Remove returns the removed value, and null once the key is gone.
            Assert.Equal("2", dict.Remove("k"));
            Assert.Null(dict.Get("k"));
            Assert.Null(dict.Remove("k"));

            List<string> seen = new List<string>();
            foreach (KeyValuePair<string, string> kv in dict)
            {
                seen.Add(kv.Key + "=" + kv.Value);
            }
            Assert.Equal(new[] { "j=3" }, seen);
            dict.Clean();
            Assert.Null(dict.Get("j"));
        }

        [Fact]
        public void FilterEmojiDropsOnlyEmoji()
        {
            // Only the emoji characters are removed; the space and the Chinese text stay.
            Assert.Equal("ok 好", YWemojiUtil.filterEmoji("ok😀 好🚀"));
            Assert.Equal("plain 中文", YWemojiUtil.filterEmoji("plain 中文"));
        }
    }
}
