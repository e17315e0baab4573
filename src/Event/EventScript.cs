/*
 * Reads an event script file into Labels, which maps each label to its lines, each line split on
 * single spaces into words.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
namespace MissionToDepths.Event
{
    public class EventScript
    {
        public Dictionary<string, List<string[]>> Labels { get { return mLabels; } private set { mLabels = value; } }
        private Dictionary<string, List<string[]>> mLabels = new Dictionary<string, List<string[]>>();

        public EventScript(string path)
        {
            LoadEventScript(path);
        }

        public void LoadEventScript(string path)
        {
            string line, label = "";
            List<string[]> sentences = null;
            using StreamReader Stream = new StreamReader(path);
            while((line = Stream.ReadLine()) != null)
            {
                if (line == "")
                    continue;
                // A line ending in ':' closes the previous label and opens a new one. For example,
                // "start:" followed by "say hi" gives Labels["start"] = [["say","hi"]]. A repeated
                // label makes Dictionary.Add throw.
                if (line.EndsWith(":"))    //ラベル
                {
                    if (sentences != null)
                        Labels.Add(label, sentences);
                    label = line.Substring(0, line.Length - 1);
                    sentences = new List<string[]>();
                }
                else
                {
                    // A content line before the first label finds sentences still null, so the
                    // file must begin with a label. Consecutive spaces produce empty words.
                    sentences.Add(line.Split(' '));
                }
            }
            if (sentences != null)
                Labels.Add(label, sentences);
            Stream.Close();
        }

    }
}
