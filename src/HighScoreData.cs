/*
 * Saves per-level high scores as XML in the application's isolated user store under FILENAME.
 * Initialize writes an all-zero record when the file is absent. It must run before LoadHighScores,
 * which opens the file with FileMode.Open and would fail if the file did not exist.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace RighteousAxe
{
    public struct HighScoreData
    {
        static int NUM_LEVELS = 1;
        public static string FILENAME = "mypersistentdata";
        /// <summary>
        /// Public fields are what XmlSerializer writes and reads; Count mirrors the array length.
        /// </summary>
        public int[] HighScoreForLevel;
        public int Count;
        public HighScoreData(int count)
        {
            HighScoreForLevel = new int[count];
            Count = count;
        }

        static IsolatedStorageFile GetIsolatedStore()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        public static void Initialize()
        {
            using IsolatedStorageFile isolatedStorage = GetIsolatedStore();

            if (!isolatedStorage.FileExists(FILENAME))
            {
                HighScoreData data = new HighScoreData(NUM_LEVELS);
                for (int i = 0; i < NUM_LEVELS; i++)
                {
                	data.HighScoreForLevel[i] = 0;
                }
                SaveHighScores(data);
            }
        }

        public static void SaveHighScores(HighScoreData data)
        {
            using IsolatedStorageFile isolatedStorage = GetIsolatedStore();
            // FileMode.Create replaces any existing file, so each save overwrites the whole
            // record.
            using (IsolatedStorageFileStream stream =
                isolatedStorage.OpenFile(FILENAME, FileMode.Create, FileAccess.Write))
            {
                var serializer = new XmlSerializer(typeof (HighScoreData));
                serializer.Serialize(stream, data);
            }
        }

        public static HighScoreData LoadHighScores()
        {
            // This default is replaced by the deserialized value.
            HighScoreData data = new HighScoreData(NUM_LEVELS);
            using IsolatedStorageFile isolatedStorage = GetIsolatedStore();

            using (IsolatedStorageFileStream stream =
                isolatedStorage.OpenFile(FILENAME, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new StreamReader(stream))
                {
                    // The text that is read is discarded; seeking back to the start lets the
                    // serializer read the stream from the beginning.
                    reader.ReadToEnd();
                    stream.Seek(0, SeekOrigin.Begin);
                    var serializer = new XmlSerializer(typeof (HighScoreData));
                    data = (HighScoreData) serializer.Deserialize(stream);
                }
            }

            return data;
        }
    }
}
