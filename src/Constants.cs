/*
 * Parses script/constants.csv into a static name-to-float table that callers read through Dict
 * after LoadScript has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MissionToDepths
{
    public static class Constants
    {
        private static Dictionary<string, float> mDict = new Dictionary<string, float>();
        public static Dictionary<string, float> Dict
        {
            get { return mDict; }
            private set { mDict = value; }
        }

        public static void LoadScript()
        {
            // Clearing first lets the script be reloaded; a name repeated within the file still
            // makes Dict.Add throw ArgumentException.
            Dict.Clear();

            using var sr = new StreamReader("script/constants.csv");
            var line = "";
            while ((line = sr.ReadLine()) != null)
            {
                // Quotes are stripped before splitting, and lines with fewer than two fields or an
                // empty name are skipped; a non-numeric second field makes Convert.ToSingle throw
                // FormatException.
                var args = line.Replace("\"", "").Split(',');

                if (args.Count() >= 2 && args[0] != "")
                {
                    Dict.Add(args[0], Convert.ToSingle(args[1]));
                }
            }
            sr.Close();
        }
    }
}
