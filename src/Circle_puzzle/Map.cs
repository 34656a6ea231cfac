namespace Circle_puzzle
{
    struct Map
    {
        public static byte[,] map = new byte[7, 7];
        public static int IndexMap = -1;
        public static int currentLevelUnlocked = 0;
        public static bool NextLevel, reload, ChangingLevel;

        public static byte[][,] mapList =
        {
            new byte[,] {
                {0,0,0,0,0,0,0},
                {0,0,0,0,0,0,0},
                {0,0,0,0,0,0,0},
                {0,0,2,0,2,0,0},
                {0,0,0,0,0,0,0},
                {0,0,0,0,0,0,0},
                {0,0,0,0,0,0,0}},
        };
    }
}
