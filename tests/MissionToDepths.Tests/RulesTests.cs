/*
 * Checks two text readers directly, without waiting on frames: the constants CSV loader and the
 * event script parser. Each test writes its own input to a temp location and removes it in a
 * finally block.
 */
using System;
using System.IO;
using MissionToDepths;
using MissionToDepths.Event;
using Xunit;

namespace MissionToDepths.Tests
{
    /// <summary>Rules of the data readers that need no window.</summary>
    [Collection("Game")]
    public class RulesTests
    {
        [Fact]
        public void ConstantsLoadScriptStripsQuotesAndSkipsShortOrNamelessRows()
        {
            string home = Directory.GetCurrentDirectory();
            // A fresh name per run keeps leftovers from earlier runs out of the way; LoadScript is
            // pointed here by changing the working directory.
            string dir = Path.Combine(Path.GetTempPath(), "mtd-constants-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "script"));
            File.WriteAllText(Path.Combine(dir, "script", "constants.csv"),
                "\"GRAVITY\",\"0.5\"\nno comma here\n,12,a comment\nFALL_MAX,12,px per frame\n");
            try
            {
                Directory.SetCurrentDirectory(dir);
                Constants.LoadScript();
                // Of the four rows only the quoted GRAVITY row and FALL_MAX count, because the row
                // without a comma and the row with an empty name are skipped.
                Assert.Equal(2, Constants.Dict.Count);
                Assert.Equal(0.5f, Constants.Dict["GRAVITY"]);
                Assert.Equal(12f, Constants.Dict["FALL_MAX"]);
            }
            finally
            {
                Directory.SetCurrentDirectory(home);
                // Reload from the real directory so the shared game gets its own constants back.
                Constants.LoadScript();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EventScriptSplitsLinesUnderTheirLabels()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "INIT:\nfadein 30 WAIT\n\ncall TALK\nreturn\nTALK:\necho t n 1 text:\n");
            try
            {
                EventScript script = new EventScript(path);
                // A line ending in a colon becomes a label even with spaces in it, so the echo
                // line is a key with no lines of its own.
                Assert.Equal(new[] { "INIT", "TALK", "echo t n 1 text" }, script.Labels.Keys);
                // The blank line is dropped, leaving fadein, call and return.
                Assert.Equal(3, script.Labels["INIT"].Count);
                Assert.Equal(new[] { "fadein", "30", "WAIT" }, script.Labels["INIT"][0]);
                Assert.Equal(new[] { "call", "TALK" }, script.Labels["INIT"][1]);
                Assert.Empty(script.Labels["echo t n 1 text"]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
