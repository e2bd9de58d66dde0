/*
 * Reads one package file laid out as a 4-byte time value, four 4-byte version numbers, a 4-byte
 * encrypt flag, a 16-byte MD5 and an entry count, followed by a length-prefixed name and
 * length-prefixed data for each entry. Load either indexes each entry's offset and size, leaving
 * the data on disk to be read by reopening the file, or reads and decodes every entry into memory
 * up front. Names are lowercased both when stored and when looked up, so lookups ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using UnityEngine;

/// <summary>
/// Locates one entry's data in the package file: offset is the absolute byte position just after
/// the entry's length field, and size is its byte count.
/// </summary>
public struct VFSFileEntryNode
{
    public long offset;
    public long size;

    public VFSFileEntryNode( long _offset, long _size)
    {
        offset = _offset;
        size = _size;
    }
}

public class VFSPackage
{
    /// <summary>
    /// Set by Load; decides which of the two dictionaries holds the entries.
    /// </summary>
    private bool isFullDataMode;

    private string filePath;

    /// <summary>
    /// Read from the package header; zero means names and data are stored without XOR coding.
    /// </summary>
    private int encrypt;
    /// <summary>
    /// 读取一个VFS 包不同的文件内容的模式  一个是文件内存模式，一个是读字节流内存模式  
    /// 仍旧采用模式结构
    /// </summary>
    private Dictionary<string, VFSFileEntryNode> fileEntryNodes = new Dictionary<string, VFSFileEntryNode>();
    /// <summary>
    /// Full-read mode: decoded entry bytes keyed by lowercase inner path.
    /// </summary>
    private Dictionary<string, byte[]> fullDataNodes = new Dictionary<string, byte[]>();
    public const int MD5Bytes = 16;

    public VFSPackage() {}

    /// <summary>
    /// Writes each entry into dir under its inner path; keys were lowercased at load, so the
    /// extracted names come out lowercase.
    /// </summary>
    public void EditorUnpackToDirectory(string dir)
    {
        if (!isFullDataMode)
        {
            foreach (var entry in fileEntryNodes)
            {
                var innerPath = entry.Key; //节点的唯一标识为文件的相对路径
                var pathName = Path.Combine(dir, innerPath); //加前缀成为真实VFS地址
                BaseHelper.MakDirValid(Path.GetDirectoryName(pathName));
                var content = ReadBytes(innerPath);//通过相对路径读取二进制数据内容
                File.WriteAllBytes(pathName, content);
            }
        }
        else
        {
            foreach (var entry in fullDataNodes)
            {
                var innerPath = entry.Key;
                var pathName = Path.Combine(dir, innerPath);
                BaseHelper.MakDirValid(Path.GetDirectoryName(pathName));
                File.WriteAllBytes(pathName, entry.Value);
            }
        }
    }
    
    public string ReadText(string innerPath)
    {
        var buf = ReadBytes(innerPath);
        if (buf != null)
        {
            return Encoding.UTF8.GetString(buf);
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Index mode opens the package, seeks to the entry, reads exactly its size and decodes that
    /// fresh buffer; full mode returns the stored array itself, so a caller that changes it changes
    /// every later read. A name found in neither mode logs a warning and returns null.
    /// </summary>
    public byte[] ReadBytes(string innerPath)
    {
        if (!isFullDataMode)
        {
            var node = new VFSFileEntryNode();
            if (fileEntryNodes.TryGetValue(innerPath.ToLower(), out node))
            {
                try
                {
                    //读取文件
                    using (FileStream fs = File.OpenRead(filePath))
                    {
                        if (fs == null)
                        {
                            UnityEngine.Debug.LogError(string.Format("VFSManager, load package fail: {0}", filePath));
                            return null;
                        }

                        //读取内部文件
                        byte[] buf = new byte[node.size];
                        fs.Seek(node.offset, SeekOrigin.Begin);
                        // The package is reopened for every read; a single Read call may return
                        // fewer bytes than asked, so it is repeated, and a file that ends early fails.
                        int readLen = 0, n;
                        while (readLen < buf.Length && (n = fs.Read(buf, readLen, buf.Length - readLen)) > 0)
                        {
                            readLen += n;
                        }
                        if (readLen < buf.Length)
                        {
                            throw new EndOfStreamException();
                        }
                        fs.Close();
                        fs.Dispose();
                        // Decoding happens on each read because index mode never keeps the data.
                        VfsHelper.XorBuff(ref buf, encrypt);
                        return buf;
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogError(string.Format("VFSManager, load package fail: {0}, info={1}", filePath, ex.ToString()));
                    return null;
                }

            }
        }
        else
        {
            byte[] buff;
            if(fullDataNodes.TryGetValue(innerPath.ToLower(), out buff))
            {
                return buff;
            }
        }
        UnityEngine.Debug.LogWarningFormat("VFSPackage ReadBytes fail [{0}]", innerPath);
        return null;
    }

    /// <summary>
    /// Two lowercase hex digits per byte: {0x0A, 0xFF} gives "0aff", and a 16-byte MD5 gives 32
    /// characters.
    /// </summary>
    public static string HashToString(byte[] hash)
    {
        StringBuilder str = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            str.Append(hash[i].ToString("x2"));
        }

        return str.ToString();
    }

    //第三个参数判断是否取MD5校验
    public bool Load(string pathname, bool fullReadMode, bool checkMD5)
    {
        // The path is kept because index mode reopens the file on every ReadBytes.
        filePath = pathname;
        isFullDataMode = fullReadMode;
        try
        {
            //Open Packcage File
            using (FileStream fs = File.OpenRead(pathname))
            {
                if (fs == null)
                {
                    Debug.LogErrorFormat("VFS[{0}] Load Failed", pathname);
                    return false;
                }
                
                var bf = new BinaryReader(fs);

                int seconds = bf.ReadInt32(); //s
                VersionData vd = new VersionData(new int[] { bf.ReadInt32(),bf.ReadInt32(),bf.ReadInt32(),bf.ReadInt32() });

                // Has to be read before the names, which are XOR-coded under the same flag.
                encrypt = bf.ReadInt32();

                //fetch the reciv md5
                var originalMD5 = bf.ReadBytes(MD5Bytes);

                //Read Files
                var entryCnt = bf.ReadInt32();
                for (int i = 0; i < entryCnt; i++)
                {
                    //读取文件名
                    var strLen = bf.ReadInt32();
                    byte[] strBuf = bf.ReadBytes(strLen);
                    string entryName = VfsHelper.BuffToString(strBuf, encrypt);
                    
                    //读取文件长度
                    int len = bf.ReadInt32();

                    if (!isFullDataMode)
                    {
                        // The stream sits just past the length field, so this is the start of the
                        // data; the Seek then skips the data to reach the next entry.
                        int pos = (int)fs.Position;
                        fs.Seek(len, SeekOrigin.Current);

                        //存储信息
                        var node = new VFSFileEntryNode(pos, len);
                        // Add throws on a name that repeats after lowercasing, and the catch below
                        // turns that into a false return.
                        fileEntryNodes.Add(entryName.ToLower(), node);
                    }
                    else
                    {
                        //读取文件
                        byte[] buff = bf.ReadBytes(len);
                        VfsHelper.XorBuff(ref buff, encrypt);
                        fullDataNodes.Add(entryName.ToLower(), buff);
                    }
                }
                

                //=======Begin data checksum==============
                //notice the file MD5 invalid
                if (checkMD5)
                {
                    //计算长度 与 数据偏移位置
                    fs.Seek(4 + 4 * 4 + 4 + MD5Bytes, SeekOrigin.Begin);

                    // The hash covers everything after the stored MD5, from offset 4 + 16 + 4 + 16
                    // = 40 (the entry count) to the end of the file.
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] fileMD5 = md5.ComputeHash(fs);
                    if (!fileMD5.SequenceEqual(originalMD5))
                    {
                        // The log turns the header's seconds, plus a fixed constant, into a date
                        // and shows the header version.
                        UnityEngine.Debug.LogErrorFormat("LDVFS[{0}] BAD_MD5 REC[{1}] CALC[{2}] VER[{3}] TIME[{4}]",
                            (new FileInfo(pathname)).Name, HashToString(originalMD5), HashToString(fileMD5), vd.ToString(), ZBSingleton<TimeMgr>.Ins.GetServerDateFormat((uint)(seconds + 28800), "yyyy/MM/dd HH:mm:ss"));
                        return false;
                    }
                    else
                    {
                        UnityEngine.Debug.LogFormat("LDVFS[{0}] FC[{1}] VER[{2}] TIME[{3}]",
                            (new FileInfo(pathname)).Name, entryCnt, vd.ToString(), ZBSingleton<TimeMgr>.Ins.GetServerDateFormat((uint)(seconds + 28800), "yyyy/MM/dd HH:mm:ss"));
                    }
                }

                bf.Close(); //though parent file closed in followed               

                return true;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogErrorFormat("LDVFS[{0}] Exception[{1}]", pathname, e.ToString());
            return false;
        }


    }

    /// <summary>
    /// Drops both indexes, after which every ReadBytes misses and returns null; filePath stays set.
    /// </summary>
    public void Unload()
    {
        fileEntryNodes.Clear();
        fullDataNodes.Clear();
    }
}
