// Stand-in for the maker's ErenLib (not to be had): an object kept in a JSON file. The file is
// read when the object is made (the factory makes it when there is none) and written by
// SaveToFile while the data is dirty; objects made with saveOnAppClose are also written by
// SeriableObject.DealAppClose when the program ends.
using System;
using System.Collections.Generic;
using System.IO;
using ErenLib.Extensions;
using Newtonsoft.Json;

namespace ErenLib.FileSerializer
{
    public static class SeriableObject
    {
        static readonly List<Action> _saveOnClose = new List<Action>();

        internal static void SaveOnAppClose(Action save)
        {
            lock (_saveOnClose) _saveOnClose.Add(save);
        }

        /// <summary>Writes every object made with saveOnAppClose whose data changed.</summary>
        public static void DealAppClose()
        {
            lock (_saveOnClose)
            {
                foreach (var save in _saveOnClose)
                {
                    try
                    {
                        save();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
            }
        }
    }

    public class SeriableObject<T>
    {
        readonly string _filename;
        readonly Func<T> _create;
        readonly object _lock = new object();
        T _data;

        /// <param name="filename">A full path, or a name under the program's data folder.</param>
        /// <param name="create">Makes the data when the file is absent or unreadable.</param>
        /// <param name="saveOnAppClose">Write the data when the program ends.</param>
        /// <param name="unknownFlag1">Meaning in the original unknown; not used.</param>
        /// <param name="unknownFlag2">Meaning in the original unknown; not used.</param>
        public SeriableObject(string filename, Func<T> create, bool saveOnAppClose = true, bool unknownFlag1 = false, bool unknownFlag2 = true)
        {
            _filename = Path.IsPathRooted(filename) ? filename : PathEx.GetFilenameUnderAppDataDir(filename);
            _create = create;
            _data = Load();
            if (saveOnAppClose) SeriableObject.SaveOnAppClose(() => SaveToFile(false));
        }

        public T Data
        {
            get { return _data; }
            set
            {
                _data = value;
                IsDirty = true;
            }
        }

        public bool IsDirty { get; set; }

        /// <summary>Writes the data if it changed; with warnSwitch a failure is also logged as an error.</summary>
        public void SaveToFile(bool warnSwitch)
        {
            lock (_lock)
            {
                if (!IsDirty) return;
                try
                {
                    FileEx.SaveToFile(_filename, JsonConvert.SerializeObject(_data));
                    IsDirty = false;
                }
                catch (Exception ex)
                {
                    if (warnSwitch) Log.Error("SeriableObject: cannot write " + _filename);
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>Replaces the data by a new one from the factory and deletes the file.</summary>
        public void ClearAll()
        {
            lock (_lock)
            {
                _data = NewData();
                FileEx.TryDelete(_filename);
                IsDirty = false;
            }
        }

        T Load()
        {
            try
            {
                var json = FileEx.TryReadFile(_filename);
                if (json != null)
                {
                    var data = JsonConvert.DeserializeObject<T>(json);
                    if (data != null) return data;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return NewData();
        }

        T NewData()
        {
            return _create == null ? default : _create();
        }
    }
}
