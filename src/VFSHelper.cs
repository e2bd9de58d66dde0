/*
 * Prepares the on-disk virtual file system: it copies package files out of Unity Resources into
 * the document directory and can patch their bytes first. It also reads build-time version and
 * config XML from Resources into GlobeVar. Package bytes are XOR-coded per byte when a package's
 * encrypt flag is nonzero. The 16-byte MD5 stored at offset 24 of a package is read as the
 * package's identity and is the value a patch must match before it is applied.
 * InitBinaryPackageParamAndCheckGameRuntimeEnv has to run before ShouldResetPatchAndVFS, because
 * the latter compares GlobeVar.localVersion with GlobeVar.binaryVersion, and the former fills
 * both.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography;
using Debug = UnityEngine.Debug;

public static class VfsHelper
{
    //异或密钥
    private const byte XOR_CHAR = 127;

    /// <summary>
    /// 路径格式化
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string NormalizePath(string path)
    {
        // Backslashes become slashes before doubled slashes are collapsed, so dir followed by two
        // backslashes and sub first turns into dir//sub, which the next Replace makes dir/sub;
        // swapping the two calls would lose that.
        path = path.Replace('\\', '/');
        path = path.Replace("//", "/");
        return path;
    }
    /// <summary>
    /// Codes the array in place, so the caller's bytes change; an encrypt value of zero leaves them
    /// as they are and any other value applies the XOR, so running it twice with the same flag
    /// restores the input.
    /// </summary>
    public static void XorBuff(ref byte[] buff, int encrypt)
    {
        if (encrypt == 0)
        {
            return;
        }

        for (int i = 0; i < buff.Length; i++)
        {
            buff[i] = (byte)(buff[i] ^ XOR_CHAR);
        }
    }
    /// <summary>
    /// Decodes the caller's array in place before turning it into text with Encoding.Default, so
    /// the passed bytes stay decoded afterwards.
    /// </summary>
    public static string BuffToString(byte[] buff, int encrypt)
    {
        XorBuff(ref buff, encrypt);
        return Encoding.Default.GetString(buff);
    }
    
    /// <summary>
    /// Returns the package's stored MD5 as 32 lowercase hex characters, or string.Empty when the
    /// asset is missing or reading throws; it reads only the header and does not hash the data.
    /// </summary>
    public static string FetchMD5FromVFS(string vfsAssetPath)
    {
        var textAsset = Resources.Load(vfsAssetPath) as TextAsset;
        if (textAsset == null)
        {
            Debug.LogErrorFormat("FetchMD5FromVFS Load Resource[{0}] Fail!", vfsAssetPath);
            return string.Empty;
        }

        byte[] buff = textAsset.bytes;
        if (buff == null)
        {
            Resources.UnloadAsset(textAsset);
            Debug.LogErrorFormat("FetchMD5FromVFS [{0}].bytes is null", vfsAssetPath);
            return string.Empty;
        }

        MemoryStream ms = new MemoryStream(buff);
        var bf = new BinaryReader(ms);
        // A package keeps its MD5 after a 4-byte time value, four 4-byte version numbers and the
        // 4-byte encrypt flag (4 + 16 + 4 = 24, the layout VFSPackage.Load reads); assets whose
        // path contains "BCTrans" are read from their first byte instead.
        int begOffset = vfsAssetPath.Contains("BCTrans") ? 0 : 24;
        string str = string.Empty;
        try
        {
            ms.Seek(begOffset, SeekOrigin.Begin);
            // A buffer shorter than the offset plus 16 yields fewer bytes rather than an
            // exception, so the hex string comes out short or empty.
            var md5 = bf.ReadBytes(VFSPackage.MD5Bytes);
            str = VFSPackage.HashToString(md5);

            return str;

        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
            return string.Empty;
        }
        finally
        {
            bf.Close();
            ms.Close();
            // Runs after the return value is computed, so the asset is released on every path past
            // the null-bytes check.
            Resources.UnloadAsset(textAsset);
        }
    }
    /// <summary>
    /// Patches a package byte array in place from a compact patch: the patch opens with the MD5 the
    /// original must carry at offset 24 and the MD5 to put there afterwards, then lists groups of
    /// positions that each receive one byte value. Returns false after logging on an MD5 mismatch,
    /// a truncated patch or a position outside the array.
    /// </summary>
    public static bool ApplyLuaBCPatch(byte[] orginalBytes, byte[] patchBytes)
    {
        MemoryStream originalStream = new MemoryStream(orginalBytes);
        var originalReader = new BinaryReader(originalStream);
        MemoryStream patchStream = new MemoryStream(patchBytes);
        var patchReader = new BinaryReader(patchStream);
        
        int begOffset = 24;
        try
        {            
            originalStream.Seek(begOffset, SeekOrigin.Begin);
            var originalMd5 = originalReader.ReadBytes(VFSPackage.MD5Bytes);
            var expectedMd5 = patchReader.ReadBytes(VFSPackage.MD5Bytes);
   
            // Stops a patch built for different content from being applied; the mismatch is thrown
            // so the catch below logs it and returns false before any byte changes.
            if (!originalMd5.SequenceEqual(expectedMd5))
            {
                string errmsg = string.Format("applyVFSPatch BAD_MD5 ORGINAL[{0}] PATCH[{1}]", VFSPackage.HashToString(originalMd5), VFSPackage.HashToString(expectedMd5));
                throw new Exception(errmsg);
            }

            // The new MD5 is written before the position changes, so if a later step throws, the
            // array keeps the new hash plus whatever changes were already written.
            var md5 = patchReader.ReadBytes(VFSPackage.MD5Bytes);
            for (int i = 0; i < VFSPackage.MD5Bytes; i++)
            {
                orginalBytes[begOffset + i] = md5[i];
            }
            
            // Scratch buffer reused for every position: three patch bytes plus a zero high byte
            // form an Int32.
            byte[] byteBuffArray = new byte[4];            
            //write otherdata
            int changeKindCnt = patchReader.ReadByte();
            int j, m;
            // Each kind is one byte value with its own list of positions; the kind count is read
            // as a single byte, so a patch holds at most 255 kinds.
            for (j = 0; j < changeKindCnt; j++)
            {
                byte changeByte = patchReader.ReadByte();
                var changeByteCnt = patchReader.ReadInt32();
                for (m = 0; m < changeByteCnt; m++)
                {
                    byte[] positionBytes = patchReader.ReadBytes(3);
                    byte samePos = patchReader.ReadByte();

                    // With BitConverter on a little-endian machine, position bytes 10 02 00 (hex)
                    // give 0x000210 = 528; three bytes cap a start position at 16,777,215.
                    byteBuffArray[0] = positionBytes[0];
                    byteBuffArray[1] = positionBytes[1];
                    byteBuffArray[2] = positionBytes[2];
                    byteBuffArray[3] = 0x00;
                    //bit 方式改成byte方式
                    int currChangePosition = System.BitConverter.ToInt32(byteBuffArray, 0);
                       
                    orginalBytes[currChangePosition] = changeByte;
                    // samePos further positions follow, each a UInt16 step from the previous one:
                    // start 528 with samePos 2 and steps 4 and 10 writes the byte at 528, 532 and
                    // 542.
                    for (int ss = samePos; ss > 0; ss--)
                    {
                        currChangePosition += patchReader.ReadUInt16();
                        orginalBytes[currChangePosition] = changeByte;
                    }
                }
            }            
        }
        catch (Exception ex)
        {
            // Reached on the MD5 mismatch thrown above, on a patch that ends early
            // (EndOfStreamException from the reader) or on a position past the end of
            // orginalBytes.
            Debug.LogError(ex.ToString());
            return false;
        }
        finally //释放此块区域存储资源
        {
            originalReader.Close();
            originalStream.Close();
            patchReader.Close();
            patchStream.Close();
        }
        return true;
    }
    /// <summary>
    /// Loads the patch as a Resources TextAsset, releases the asset once its bytes are held, and
    /// applies them to orginalBytes; a missing asset or null bytes return false without touching
    /// the array.
    /// </summary>
    private static bool applyVFSPatch(byte[] orginalBytes, string patchAssetPath)
    {
        var textAsset = Resources.Load(patchAssetPath) as TextAsset;
        if (textAsset == null)
        {
            Debug.LogErrorFormat("applyVFSPatch Load Resource[{0}] Fail!", patchAssetPath);
            return false;
        }
        byte[] patchBytes = textAsset.bytes;
        Resources.UnloadAsset(textAsset);

        if (patchBytes == null)
        {
            Debug.LogErrorFormat("applyVFSPatch patchBytes [{0}].bytes is null", patchAssetPath);
            return false;
        }
        return ApplyLuaBCPatch(orginalBytes, patchBytes);
    }
    /// <summary>
    /// VFS相关的资源释放
    /// </summary>
    /// <param name="dst"></param>
    /// <param name="src"></param>
    public static bool ReleaseAssetFromResourcesFolderToDoc(string dst, string src, string diffPatch, bool forceOverwrite)
    {
        // Copies Resources asset src to file dst, first applying diffPatch to the bytes in memory
        // when it is non-empty. With forceOverwrite an existing dst is deleted; without it, dst is
        // kept when its length equals the buffer's and replaced otherwise, so only the length is
        // compared. Any failure returns false.
        var textAsset = Resources.Load(src) as TextAsset;
        if (textAsset == null)
        {
            Debug.LogErrorFormat("Resource Load [{0}] Fail!", src);
            return false;
        }

        //读取出资源文件二进制内容
        byte[] buff = textAsset.bytes;
        if (buff == null)
        {
            Resources.UnloadAsset(textAsset);
            Debug.LogErrorFormat("Resource [{0}].bytes is null", src);
            return false;
        }
        //都改为 Resource Bytes内贴补丁
        if (!string.IsNullOrEmpty(diffPatch) && !applyVFSPatch(buff, diffPatch))
        {
            Debug.LogErrorFormat("apply VFSPatch [{0}] to [{1}] failed",diffPatch, src);
            Resources.UnloadAsset(textAsset);
            return false;
        }

        bool succeed = true;
        // Taken after patching; the patch only overwrites bytes, so this equals the asset's
        // length.
        var _targetBuffSize = (long)buff.Length;

        //保存VFS资源到Document目录下
        try
        {
            var dir = Path.GetDirectoryName(dst);
            // When the directory cannot be made, the asset is released and false returned without
            // writing.
            if (!BaseHelper.MakDirValid(dir))
            {
                Resources.UnloadAsset(textAsset);
                return false;
            }

            //如果不需要强制覆盖
            bool needReleaseVFS = true;
            var fi = new FileInfo(dst);
            if (fi.Exists)
            {
                if (forceOverwrite)
                {
                    BaseHelper.ForceDeleteFile(dst);
                }
                else
                {
                    var fileLen = fi.Length;
                    if (fileLen != _targetBuffSize)
                    {
                        BaseHelper.ForceDeleteFile(dst);
                    }
                    else
                    {
                        // A file of equal length counts as already released; its content is not
                        // read.
                        needReleaseVFS = false;
                    }
                }
            }
            fi = null;
            if (needReleaseVFS)
            {
                File.WriteAllBytes(dst, buff);
                // The length is read back from disk after writing; a mismatch deletes dst and
                // reports failure.
                FileInfo test = new FileInfo(dst);
                var testLen = test.Length;
                if (_targetBuffSize != testLen)
                {
                    succeed = false;
                    BaseHelper.ForceDeleteFile(dst);
                    Debug.LogErrorFormat("Release VFS[{0}] Fail src[{1}] dst[{2}]", dst, textAsset.bytes.Length, testLen);
                }
            }
        }
        catch (Exception e)
        {
            succeed = false;
            // Any exception, including one from the write itself, calls ForceDeleteFile on dst and
            // reports failure.
            BaseHelper.ForceDeleteFile(dst);
            Debug.LogError(string.Format("Release File {0} Fail, Exception: {1}!", dst, e.ToString()));
        }

        //消费之后 立即释放资源
        Resources.UnloadAsset(textAsset);
        return succeed;
    }
    /// <summary>
    /// Reads BinaryData/&lt;path&gt; from Resources, passes its bytes through
    /// BaseHelper.TrimBom2Utf8 and parses them into a SecurityElement, releasing the asset
    /// afterwards; returns null when the asset does not exist.
    /// </summary>
    public static SecurityElement ReadBinaryDataXml(string path) {
        var textAsset = ReadBinaryFromResourcesFolder(path);
        if (textAsset != null) {
            var xmlNode = XmlReadHandle.ReadString(BaseHelper.TrimBom2Utf8(textAsset.bytes));
            Resources.UnloadAsset(textAsset);
            return xmlNode;
        }

        return null;
    }
    /// <summary>
    /// Loads the "ver" attribute of Config/Version into a VersionData and stores it as
    /// GlobeVar.binaryVersion; false if the XML is missing or VersionData.Load rejects the value.
    /// </summary>
    public static bool InitBinaryVersion() {
        var config = ReadBinaryDataXml("Config/Version");
        if (config == null)
            return false;

        var versionData = new VersionData();
        if (!versionData.Load(XmlReadHandle.GetAttribute(config, "ver")))
            return false;
        GlobeVar.binaryVersion.SetValue(versionData);
        return true;
    }
    public static bool InitBinaryPackageConfigParam() {
        var config = ReadBinaryDataXml("Config/Config");
        if (config == null)
            return false;

        GlobeVar.setCdnUrl(XmlReadHandle.GetAttribute(config, "cdnUrl"));
        GlobeVar.BugReportUrl = XmlReadHandle.GetAttribute(config, "bugReportUrl");
        // Convert.ToInt32 throws on non-numeric text, and nothing here catches it.
        GlobeVar.bugMaxLen = Convert.ToInt32(XmlReadHandle.GetAttribute(config, "bugMaxLength"));
        GlobeVar.serverListUrl = XmlReadHandle.GetAttribute(config, "serverListUrl");
        GlobeVar.serverPort = XmlReadHandle.GetAttribute(config, "serverPort");
        GlobeVar.actorListUrl = XmlReadHandle.GetAttribute(config, "actorListUrl");
        GlobeVar.sdkLoginUrl = XmlReadHandle.GetAttribute(config, "sdkLoginUrl");
        // A noticeServerUrl that is already set is kept; the XML only fills it when empty.
        if (string.IsNullOrEmpty(GlobeVar.noticeServerUrl))
            GlobeVar.noticeServerUrl = XmlReadHandle.GetAttribute(config, "noticeServerUrl");
        return true;
    }
    /// <summary>
    /// Checks the document directory, then loads version and config data. A directory failure
    /// returns ENV_CHECK_FAIL at once; after that every step still runs even if an earlier one
    /// fails, and any failure makes the result DATA_BAD.
    /// </summary>
    public static int InitBinaryPackageParamAndCheckGameRuntimeEnv()
    {
        if(!DirDefine.CheckAndFixAndroidDocumentDir())
            return RuntimeEnvResultCode.ENV_CHECK_FAIL;//无法任何处理，必须重新安装App
        var stat = RuntimeEnvResultCode.OK;
        if (!InitBinaryVersion())
        {
            Log.Error("InitBinaryVersion Failed!");
            stat = RuntimeEnvResultCode.DATA_BAD;
        }

        // Read between the two steps; ShouldResetPatchAndVFS compares it with binaryVersion.
        GlobeVar.localVersion = VFSRuntimeMap.ReadLocalVersionData();
        
        if (!InitBinaryPackageConfigParam())
        {
            Log.Error("InitBinaryPackageConfigParam Failed!");
            stat = RuntimeEnvResultCode.DATA_BAD;
        }
        return stat;
    }
    
    public static bool ShouldResetPatchAndVFS()
    {
        var lastFailed = PatchFileUpdate.IsLastReleaseFileFailed();
        // The reset is requested when the last release failed or when
        // localVersion.Great(binaryVersion) is false.
        var local2BinaryGreat = GlobeVar.localVersion.Great(GlobeVar.binaryVersion);

        if (lastFailed || !local2BinaryGreat)
            return true;
        return false;
    }
    public static TextAsset ReadBinaryFromResourcesFolder(string path)
    {
        // Resources.Load takes paths without extensions, so one is stripped: "Config/Version.xml"
        // is loaded as "BinaryData/Config/Version".
        var pathext = Path.GetExtension(path);
        if (pathext.Length > 0)
        {
            path = path.Substring(0, path.Length - pathext.Length);
        }
        var textPath = string.Format("BinaryData/{0}", path);
        var textAsset = Resources.Load(textPath) as TextAsset;
        return textAsset;
    }
}
