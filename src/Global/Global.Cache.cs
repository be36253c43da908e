/*
 * Provides a process-wide keyed store, helpers that close temporary streams and copy, move or
 * delete directory trees, and a per-instance buffered copier between streams. CacheBase creates
 * either memory streams or uniquely named temporary files under a root folder. Closing one through
 * Cache.CloseStream also deletes any file behind it. StreamSaveAs copies through a reusable byte
 * buffer in chunks no larger than Cache_Size________________, can raise an event for each chunk
 * written, and gives up after a set number of empty reads. Directory_Operate walks the source tree
 * recursively, handling files first and then subdirectories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Global
{
    public static class Cache
    {
        #region /// <summary> 基础操作区域

        /// <summary>
        /// A single static table shared by every caller of Cache.
        /// </summary>
        private static Hashtable _Storage = new Hashtable();
        public static Hashtable Storage
        {
            get { return Cache._Storage; }
        }

        public static void Add(object p_Key, object p_Value)
        {
            // Hashtable.Add throws ArgumentException if the key is already present; this method
            // never overwrites an entry.
            _Storage.Add(p_Key, p_Value);
        }

        public static void Remove(object p_Key)
        {
            _Storage.Remove(p_Key);
        }

        public static object Get(object p_Key)
        {
            // Returns null both for a missing key and for a key stored with a null value;
            // ContainsKey tells the two apart.
            return _Storage[p_Key];
        }

        public static bool ContainsKey(object p_Key)
        {
            return _Storage.ContainsKey(p_Key);
        }

        public static bool ContainsValue(object p_Value)
        {
            return _Storage.ContainsValue(p_Value);
        }

        public static ICollection Values
        {
            get
            {
                return _Storage.Values;
            }
        }
        #endregion /// <summary> 基础操作区域

        #region /// <summary> 数据流操作区域

        /// <summary>
        /// Closes the stream and, when it is a FileStream, deletes the file it was opened on, so
        /// the data of a file-backed cache is gone after this call.
        /// </summary>
        public static void CloseStream(System.IO.Stream p_Stream)
        {
            p_Stream.Close();
            if (p_Stream is FileStream)
            {
                File.Delete((p_Stream as FileStream).Name);
            }
            p_Stream = null;
        }

        public enum Directory_Operate_Type
        {
            Copy = 0,
            Move = 1,
            Drop = 2
        }

        /// <summary>
        /// Copy and Move rebuild the tree under the target, replacing files of the same name, and
        /// Move and Drop then remove the source directory. Drop ignores the target for files and
        /// only passes a derived path down in the recursion.
        /// </summary>
        public static void Directory_Operate(string p_Directory_Source, string p_Directory_Target, Directory_Operate_Type p_Operator_Type)
        {
            // Drop writes nothing, so only Copy and Move create the target folder.
            if (p_Operator_Type != Directory_Operate_Type.Drop)
            {
                if (!Directory.Exists(p_Directory_Target))
                {
                    Directory.CreateDirectory(p_Directory_Target);
                }
            }
            string _Directory_Source = "";
            string _Directory_Target = "";

            string[] _Directory_Source_Files = Directory.GetFiles(p_Directory_Source);
            if (p_Operator_Type == Directory_Operate_Type.Copy)
            {
                for (int i = 0; i < _Directory_Source_Files.Length; i++)
                {
                    _Directory_Source = _Directory_Source_Files[i];
                    _Directory_Target = p_Directory_Target + System.IO.Path.DirectorySeparatorChar.ToString() + System.IO.Path.GetFileName(_Directory_Source);
                    // File.Copy without overwrite fails on an existing file, so any existing
                    // target file is deleted first.
                    if (File.Exists(_Directory_Target))
                    {
                        File.Delete(_Directory_Target);
                    }
                    File.Copy(_Directory_Source, _Directory_Target);
                }
            }
            else if (p_Operator_Type == Directory_Operate_Type.Move)
            {
                for (int i = 0; i < _Directory_Source_Files.Length; i++)
                {
                    _Directory_Source = _Directory_Source_Files[i];
                    _Directory_Target = p_Directory_Target + System.IO.Path.DirectorySeparatorChar.ToString() + System.IO.Path.GetFileName(_Directory_Source);
                    // File.Move also fails if the destination exists, hence the same delete.
                    if (File.Exists(_Directory_Target))
                    {
                        File.Delete(_Directory_Target);
                    }
                    File.Move(_Directory_Source, _Directory_Target);
                }
            }
            else if (p_Operator_Type == Directory_Operate_Type.Drop)
            {
                for (int i = 0; i < _Directory_Source_Files.Length; i++)
                {
                    _Directory_Source = _Directory_Source_Files[i];
                    if (File.Exists(_Directory_Source))
                    {
                        File.Delete(_Directory_Source);
                    }
                }
            }
            string[] _Directory_Source_Directories = Directory.GetDirectories(p_Directory_Source);
            for (int i = 0; i < _Directory_Source_Directories.Length; i++)
            {
                // The child's target is the target plus the source child's last path segment,
                // separator included: source child /a/logs with target /b gives /b/logs.
                Directory_Operate(_Directory_Source_Directories[i], p_Directory_Target + _Directory_Source_Directories[i].Substring(_Directory_Source_Directories[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar)), p_Operator_Type);
            }
            // This runs after the recursion, so subdirectories are already handled; Delete with
            // recursive true removes whatever is left, including the emptied source.
            if (p_Operator_Type != Directory_Operate_Type.Copy)
            {
                if (Directory.Exists(p_Directory_Source))
                {
                    Directory.Delete(p_Directory_Source, true);
                }
            }
        }
        #endregion /// <summary> 数据流操作区域
    }
    /// <summary> 缓存操作类
    /// 
    /// </summary>
    public class CacheBase
    {
        public enum Cache_Type
        {
            File = 0,
            Memory = 1
        }
        #region /// <summary> 直接读取数据区域
        public delegate void Handler_OnReadBlock(int p_Block_Length, System.IO.Stream p_Stream_Destination);

        /// <summary> 文件缓存的路径
        /// 初始设置值:文件缓存的路径 seted by consturt method
        /// 获取基于最后文件缓存器的存放路径
        /// 基于最后文件缓存器的存放路径
        /// </summary>
        public string FileCache__Root_Path______ = "";

        /// <summary> 最近生成的存放在硬盘上的缓存文件名
        /// 获取最近生成的存放在硬盘上的缓存文件名
        /// 最近生成的存放在硬盘上的缓存文件名
        /// </summary>
        public string FileCache__Last_File______ = "";

        /// <summary> 缓存空间的大小
        /// 获取缓存空间的大小
        /// 缓存空间的大小
        /// </summary>
        public int Cache_Size________________ = 65536;

        /// <summary> 仅仅作为缓冲区的作用
        /// 获取仅仅作为缓冲区的作用
        /// 仅仅作为缓冲区的作用
        /// </summary>
        public byte[] Cache_Buffer______________;

        /// <summary> 每写入一个数据块时触发的事件
        /// </summary>
        public CacheBase.Handler_OnReadBlock Event_OnReadBlock;

        /// <summary> 读入数据为0次的计数器
        /// 获取读入数据为0次的计数器
        /// 读入数据为0次的计数器
        /// </summary>
        public int ReadCount_EqualZero_TryCount;
        #endregion /// <summary> 直接读取数据区域
        #region /// <summary> 缓存区的重设方法
        /// <summary> 文件缓存器存放在系统的临时文件夹.
        /// </summary>
        public CacheBase() : this(System.IO.Path.GetTempPath())
        {
        }

        /// <summary> 指定缓存文件缓存器存放文件的文件夹.
        /// </summary>
        public CacheBase(string p_FileCache_RootPath)
        {
            FileCache__Root_Path______ = p_FileCache_RootPath;
            // Creates the root folder if it is absent, so CreateStream can open files there.
            if (!Directory.Exists(FileCache__Root_Path______))
            {
                Directory.CreateDirectory(FileCache__Root_Path______);
            }
        }

        /// <summary>
        /// 重置缓存Buffer
        /// </summary>
        public void ResetCacheBuffer()
        {
            // Reallocates only when there is no buffer or Cache_Size________________ has changed.
            // A new size therefore takes effect on the next CreateStream or StreamSaveAs, and
            // otherwise every call on this instance reuses the same array.
            if (Cache_Buffer______________ == null || Cache_Buffer______________.Length != Cache_Size________________)
            {
                Cache_Buffer______________ = new byte[Cache_Size________________];
            }
        }
        #endregion /// <summary> 缓存区的重设方法
        #region /// <summary> 新建流事件的方法
        /// <summary> 指定流的承载方式.
        /// </summary>
        public System.IO.Stream CreateStream(Cache_Type p_Cache_Type)
        {
            ResetCacheBuffer();
            System.IO.Stream _Stream = null;
            if (p_Cache_Type == Cache_Type.Memory)
            {
                _Stream = new MemoryStream();
            }
            else
            {
                // Each file gets a new GUID name ending in .tmp under the root.
                // FileCache__Last_File______ keeps only the latest path, so this object no longer
                // holds earlier ones.
                FileCache__Last_File______ = FileCache__Root_Path______ + System.IO.Path.DirectorySeparatorChar + Guid.NewGuid().ToString() + ".tmp";
                _Stream = File.Open(FileCache__Last_File______, FileMode.Create, FileAccess.ReadWrite);
            }
            return _Stream;
        }
        #endregion /// <summary> 新建流事件的方法
        #region /// <summary> 关闭流事件的方法
        /// <summary> 流的关闭操作.
        /// </summary>
        public void CloseStream(System.IO.Stream p_Stream)
        {
            // Goes through Cache.CloseStream, so a file-backed stream from CreateStream has its
            // temporary file deleted.
            Cache.CloseStream(p_Stream);
        }
        #endregion /// <summary> 流的关闭操作
        #region /// <summary> 流保存属性给出的事件的方法
        /// <summary>
        /// 指定数据流合并
        /// 指定数据流合并
        /// </summary>
        /// <param name="p_Stream_Source">原始数据源</param>
        /// <param name="p_Stream_Target">目标数据流</param>
        /// <param name="p_Content_Length">合并长度</param>
        /// <param name="p_Release_Event">释放长度对应该事件触发</param>
        /// <param name="p_ReadCount_EqualZero_TryAgain">数据源长度到达后，再读取的安全次数</param>
        public int StreamSaveAs(System.IO.Stream p_Stream_Source, System.IO.Stream p_Stream_Target, int p_Content_Length, bool p_Release_Event, int p_ReadCount_EqualZero_TryAgain)
        {
            // Copies from source to target and returns the number of bytes copied. With
            // p_Content_Length above zero it reads exactly that many, at most one buffer per read:
            // 100000 bytes with the 65536 default asks for 65536, then for the 34464 left, or more
            // reads if one comes up short. With zero or less, every read asks for a full buffer
            // and only empty reads end the loop.
            int _Read_Length = 0;
            int _Read_Cumulant = 0;
            int _Each_Length_OfWrite = 0;
            int _Last_Length_OfWrite = 0;
            ResetCacheBuffer();
            // Counts every empty read of this call, not only consecutive ones, and stays readable
            // after the call returns.
            ReadCount_EqualZero_TryCount = 0;
            do
            {
                if (p_Content_Length > 0)
                {
                    _Read_Length = p_Content_Length - _Read_Cumulant;
                }
                else
                {
                    _Read_Length = Cache_Buffer______________.Length;
                }
                if (_Read_Length > Cache_Buffer______________.Length)
                {
                    _Each_Length_OfWrite = Cache_Buffer______________.Length;
                }
                else
                {
                    _Each_Length_OfWrite = _Read_Length;
                }
                _Last_Length_OfWrite = p_Stream_Source.Read(Cache_Buffer______________, 0, _Each_Length_OfWrite);
                _Read_Cumulant += _Last_Length_OfWrite;
                if (_Last_Length_OfWrite == 0)
                {
                    ReadCount_EqualZero_TryCount++;
                    // With p_ReadCount_EqualZero_TryAgain set to 2, the loop stops on the third
                    // empty read and returns fewer bytes than asked.
                    if (ReadCount_EqualZero_TryCount > p_ReadCount_EqualZero_TryAgain)
                    {
                        break;
                    }
                }
                else
                {
                    p_Stream_Target.Write(Cache_Buffer______________, 0, _Last_Length_OfWrite);
                    p_Stream_Target.Flush();
                    if (p_Release_Event)
                    {
                        StreamSaveed(_Last_Length_OfWrite, p_Stream_Target);
                    }
                }
            }
            while (_Read_Cumulant != p_Content_Length);
            return _Read_Cumulant;
        }

        /// <summary> 流保存方式的事件.
        /// </summary>
        public virtual void StreamSaveed(int p_Block_Length, System.IO.Stream p_Stream_Destination)
        {
            // Virtual so a subclass can act on each chunk; the base only forwards to
            // Event_OnReadBlock when one is set.
            if (Event_OnReadBlock != null)
            {
                Event_OnReadBlock(p_Block_Length, p_Stream_Destination);
            }
        }
        #endregion /// <summary> 流保存方式的事件
    }
}
