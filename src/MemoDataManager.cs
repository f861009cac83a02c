/*
 * Keeps the program's memo list and an order-changed flag in one lazily created instance, and
 * stores both as a single binary-serialized object in a file inside the memo data folder. The
 * first read of Instance builds that instance; its constructor starts with an empty list and then
 * calls Load. Save writes the current Items and IsOrderChanged back, wrapped together in SaveData,
 * and Load restores both from that same wrapper.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Com.Pelvitia.PC.TouchMemo
{
    internal class MemoDataManager
    {
        /// <summary>
        /// BinaryFormatter requires this attribute here, and on every MemoData held in the list.
        /// </summary>
        [Serializable]
        private class SaveData
        {
            public SaveData(List<MemoData> memoDataList, bool isOrderChanged)
            {
                MemoDataList = memoDataList;
                IsOrderChanged = isOrderChanged;
            }

            public List<MemoData> MemoDataList { get; private set; }

            public bool IsOrderChanged { get; private set; }
        }

        private static MemoDataManager s_instance;

        private static readonly string s_dataFilePath;

        static MemoDataManager()
        {
            s_dataFilePath = System.IO.Path.Combine(MiscellaneousHelper.MemoDataFolderPath, Properties.Resources.MemoDataFileName);
        }

        private MemoDataManager()
        {
            // The empty list stays in place when no data file exists, so Items is not null after
            // construction.
            Items = new List<MemoData>();
            Load();
        }

        public static MemoDataManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new MemoDataManager();
                }

                return s_instance;
            }
        }

        public List<MemoData> Items { get; private set; }

        public bool IsOrderChanged { get; set; }

        public void Load()
        {
            // A missing file leaves Items and IsOrderChanged unchanged; exceptions from reading or
            // the cast are not caught here.
            if (File.Exists(s_dataFilePath))
            {
                using (var fs = new FileStream(s_dataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var formatter = new BinaryFormatter();
                    var saveData = (SaveData)formatter.Deserialize(fs);

                    Items = saveData.MemoDataList;
                    IsOrderChanged = saveData.IsOrderChanged;
                }
            }
        }

        public void Save()
        {
            if (!Directory.Exists(MiscellaneousHelper.MemoDataFolderPath))
            {
                // FileStream does not create folders, so the first save into a new folder needs
                // this step.
                Directory.CreateDirectory(MiscellaneousHelper.MemoDataFolderPath);
            }

            // FileMode.Create replaces any existing file completely.
            using (var fs = new FileStream(s_dataFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(fs, new SaveData(Items, IsOrderChanged));
            }
        }
    }
}
