/*
 * Checks helpers from Onboard.Utils: registry values read back through RegistryHelper, the
 * dev-testing switch Globals derives from one of them, ConcurrentHashSet keeping its comparer
 * across a BinaryFormatter round trip, and FileFolderHelper's file-content check and tree
 * deletion. The test that changes a shared registry value reads the old value first and writes it
 * back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Onboard.Utils;
using Onboard.Utils.DSImplementations;
using Xunit;

namespace Onboard.Tests
{
    public class OnboardUtilsTests
    {
        [Fact]
        public void RegistryValuesAreReadBackAndAbsentOnesAreBlank()
        {
            // A random name keeps this test clear of real values and of other runs.
            string name = "test_" + Guid.NewGuid().ToString("N");
            RegistryHelper.SetValue(name, @"C:\Program Files\MeldaRix");
            string value;
            RegistryHelper.GetValue(name, out value);
            Assert.Equal(@"C:\Program Files\MeldaRix", value);

            // The Launcher starts nothing when InstallationDir is absent: it must read as blank, not null.
            RegistryHelper.GetValue("absent_" + name, out value);
            Assert.Equal(string.Empty, value);
        }

        [Fact]
        public void DevTestingModeFollowsTheRegistryValue()
        {
            string saved;
            // An absent value reads back as the empty string, as the first test shows, and that is
            // what the finally block writes back.
            RegistryHelper.GetValue("devtesting", out saved);
            try
            {
                RegistryHelper.SetValue("devtesting", "1");
                Assert.True(Globals.IsDevTestingMode());
                // The value "1" turns the mode on, and the text "false" turns it off.
                RegistryHelper.SetValue("devtesting", "false");
                Assert.False(Globals.IsDevTestingMode());
            }
            finally
            {
                RegistryHelper.SetValue("devtesting", saved);
            }
        }

        [Fact]
        public void ConcurrentHashSetKeepsItsComparerThroughSerialization()
        {
            // With an ignore-case comparer the second Add differs only in case and returns false.
            var set = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            Assert.True(set.Add("user@example.com"));
            Assert.False(set.Add("USER@example.com"));

            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, set);
            // The stream is rewound to its start before deserializing, or Deserialize would read
            // from the end.
            stream.Position = 0;
            var restored = (ConcurrentHashSet<string>)formatter.Deserialize(stream);

            Assert.Equal(new[] { "user@example.com" }, restored.ToList());
            // The restored set still rejects a differently cased address, so the comparer came
            // back with the items rather than a case-sensitive default.
            Assert.False(restored.Add("User@Example.com"));
        }

        [Fact]
        public void DeleteDirectoryRemovesTheWholeTreeAndFileHasContentNeedsBytes()
        {
            // A unique temp folder keeps runs apart.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string empty = Path.Combine(root, "empty.log");
            string full = Path.Combine(root, "sub", "full.log");
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(empty, string.Empty);
            File.WriteAllText(full, "failure");
            // A read-only file one level down checks that DeleteDirectory removes the whole tree,
            // this file included.
            File.SetAttributes(full, FileAttributes.ReadOnly);

            Assert.False(FileFolderHelper.FileHasContent(empty));
            Assert.True(FileFolderHelper.FileHasContent(full));
            // A missing file reads as having no content rather than throwing, just like a
            // zero-length one.
            Assert.False(FileFolderHelper.FileHasContent(Path.Combine(root, "missing.log")));

            FileFolderHelper.DeleteDirectory(root);
            Assert.False(Directory.Exists(root));
        }
    }
}
