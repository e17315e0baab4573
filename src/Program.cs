using System;

namespace MissionToDepths
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>The main entry point for the application.</summary>
        static void Main(string[] args)
        {
            bool isDebugMode = CheckContainString("debug", args);
            bool isMute = CheckContainString("mute", args);
            using (GameMain game = new GameMain(isDebugMode, isMute))
            {
                game.Run();
            }
        }
        static bool CheckContainString(string line, string[] array)
        {
            foreach (string s in array)
            {
                if (s.Equals(line))
                {
                    return true;
                }
            }
            return false;
        }
    }
#endif
}
