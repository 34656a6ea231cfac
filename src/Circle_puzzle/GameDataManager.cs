/*
 * Saves the unlocked level, map index and music and sound flags to a file in per-user isolated
 * storage, and loads them back into the static fields of Map and SongsManager. SaveData writes
 * four values in a fixed order, and LoadData reads them back from fixed byte offsets, so both
 * methods must change together.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace Circle_puzzle
{
    class GameDataManager
    {
        public const string SAVEFILENAME = "data";

        /// <summary>
        /// One store is opened when the class is first used and shared by both methods.
        /// </summary>
        private static readonly IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication();

        public static void SaveData()
        {
            // FileMode.Create truncates an existing file, so no bytes from an earlier save remain
            // after the new data.
            IsolatedStorageFileStream fileStream = savegameStorage.OpenFile(SAVEFILENAME, FileMode.Create);
            if (fileStream != null)
            {
                // Add Indexes Selected
                fileStream.Write(BitConverter.GetBytes(Map.currentLevelUnlocked), 0, 4);
                fileStream.Write(BitConverter.GetBytes(Map.IndexMap - 1), 0, 4);

                // Add Music and Sounds
                fileStream.Write(BitConverter.GetBytes(SongsManager.MusicIsActive), 0, 1);
                fileStream.Write(BitConverter.GetBytes(SongsManager.SfxIsActive), 0, 1);

                fileStream.Close();
            }
        }

        public static void LoadData()
        {
            // With no save file, every field keeps whatever value it already had.
            if (savegameStorage.FileExists(SAVEFILENAME))
            {
                IsolatedStorageFileStream fileStream = savegameStorage.OpenFile(SAVEFILENAME, FileMode.Open);
                if (fileStream != null)
                {
                    // The buffer is larger than the ten bytes written; bytes the file does not
                    // fill stay zero, and they read back as 0 or false.
                    byte[] data = new byte[256];
                    fileStream.Read(data, 0, 256);

                    // These offsets must match the write order in SaveData: 0-3, 4-7, 8 and 9.
                    // Set Indexes
                    Map.currentLevelUnlocked = BitConverter.ToInt32(data, 0);
                    Map.IndexMap = BitConverter.ToInt32(data, 4);

                    // Set Music and Effects
                    SongsManager.MusicIsActive = BitConverter.ToBoolean(data, 8);
                    SongsManager.SfxIsActive = BitConverter.ToBoolean(data, 9);

                    fileStream.Close();
                }
            }
        }
    }
}
