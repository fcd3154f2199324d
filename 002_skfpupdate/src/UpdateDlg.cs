/*
 * Runs an update inside a borderless dialog. Once the form loads, a background worker checks each
 * file listed in UpdateFiles\downloadInfo.xml against its CRC value, stops the programs that may
 * hold those files, copies or runs the files by category, and writes progress back into that XML.
 * When the work ends, the dialog either relaunches the main program or reports the failure.
 * analasysDownloadInfo must run first, because it fills the five file dictionaries and currentVer,
 * which every later step reads. Steps report failure through the shared fields kpUpScuess,
 * dcUpScuess and arr_Ex, and the completion handler on the UI thread uses them to choose between
 * launching the program and showing an error box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace skfp.update
{
    public partial class UpdateDlg : Form
    {
        /// <summary>
        /// Version strings and descriptions that analasysDownloadInfo reads from downloadInfo.xml.
        /// They stay empty when the matching nodes are absent. Because they are static, other
        /// classes can read them without a dialog instance.
        /// </summary>
        public static string ZSJCVer = ""; //智税集成版本
        public static string ZSJCVerDesc = "";
        public static string DCVer = "";//DC版本
        public static string DCVerDesc = "";//DC版本描述

        /// <summary>
        /// Form and cursor positions captured when the title label is pressed. The move handler
        /// offsets the form from them.
        /// </summary>
        Point formPosition;  //窗体的位置
        Point mousePoint;  //鼠标的位置

        /// <summary>
        /// Each dictionary maps a key to the entry's FileName from downloadInfo.xml and holds only
        /// files whose CRC matched. For KP entries the key is the full relative path. For
        /// certificate and third-party entries the leading "system\" or "temp\" prefix is removed
        /// from it.
        /// </summary>
        private Dictionary<string, string> dictKPFiles = new Dictionary<string, string>();//国税 报税 公用
         private Dictionary<string, string> dictZSJCFiles = new Dictionary<string, string>();//智税
        private Dictionary<string, string> dictDCFiles = new Dictionary<string, string>();//底层
         private Dictionary<string, string> dictCertFiles = new Dictionary<string, string>();//证书
        private Dictionary<string, string> dictThirdFiles = new Dictionary<string, string>();//三方程序
        /// <summary>
        /// Holds the source path, target path and exception message of the last copy failure. The
        /// completion handler tests slot 2 for file-in-use wording.
        /// </summary>
        private string[] arr_Ex = new string[3];//file,
        /// <summary>
        /// Cleared when the DC tool exits with a non-zero code or cannot be started. It is only
        /// shown as a tip and passed to the result dialog; it does not stop the install.
        /// </summary>
        private bool dcUpScuess = true;//底层升级是否成功，设备启动经常失败，在底层升级失败的时候给个提示
        /// <summary>
        /// Cleared by a failing main-program step, a failing integration step or a locked DLL. When
        /// false, the database, status and registry steps are skipped and the completion handler
        /// shows an error instead of launching the program.
        /// </summary>
        private bool kpUpScuess = true;//是否成功升级
        /// <summary>
        /// Description read from KPRJ/KP/VerDesc.
        /// </summary>
        public static string VerDesc = string.Empty;//备注
        private string rootKPPath = "";//开票软件根路径
        private UpdateUtil upUtil = new UpdateUtil();
        /// <summary>
        /// Version read from KPRJ/KP/Version. A leading "V4" or "V3" (compared case-insensitively)
        /// decides which processes, registry keys, DLL registration and launcher are used. It is
        /// empty until analasysDownloadInfo runs.
        /// </summary>
        private string currentVer = "";//当前版本
        private bool isMouseDown = false;
        /// <summary>
        /// Only cleared here and passed to the result dialog.
        /// </summary>
        private List<string> li_ErrorTaxCode = new List<string>(); //记录出错的税号
        /// <summary>
        /// Cleared when the third-party UpdateDesc.xml sets runMain to "0", which stops the main
        /// program from being launched.
        /// </summary>
        private bool isRunMain = true;
        /// <summary>
        /// Created in UpdateDlg_Load. It is a separate object from the designer's
        /// backgroundWorker1.
        /// </summary>
        private BackgroundWorker worker;  //启动后台线程 

        /// <summary>
        /// Program path supplied by the caller. Its process is stopped along with the others before
        /// files are replaced.
        /// </summary>
        private string ZsjcCallProPath = "";//指定智税集成调用程序名，如xxx\xxx.exe或xxx.exe
        /// <summary>
        /// When false, the form is hidden after it is shown, the result dialog is skipped and the
        /// main program is not launched.
        /// </summary>
        private bool bShowUI = true;//是否显示界面
        /// <summary>
        /// Arguments passed only to the V4 launcher.
        /// </summary>
        private string QPTPars = "";

     
        public UpdateDlg(string _ZsjcCallProPath, bool _bShowUI, string _QPTPars)
        {
            
            InitializeComponent();

            // Every path in this class is built from the executable's folder. The main program
            // itself is updated in the parent of that folder.
            rootKPPath = Application.StartupPath;

            ZsjcCallProPath = _ZsjcCallProPath;
            bShowUI = _bShowUI;
            QPTPars = _QPTPars;

            // Leftover temp.t1 and temp.t2 files are removed on every start. A failure is logged
            // and the update still goes ahead.
            try
            {
                if (File.Exists(rootKPPath + "\\temp.t1"))
                {
                    File.Delete(rootKPPath + "\\temp.t1");
                }
                if (File.Exists(rootKPPath + "\\temp.t2"))
                {
                    File.Delete(rootKPPath + "\\temp.t2");
                }
            }
            catch (System.Exception ex)
            {
                Log.LogDebug("删除临时文件失败。不影响本税号升级。" + ex.ToString());
            }

            li_ErrorTaxCode.Clear();
        }

       

        /**
         * 改变显示的文字，提示
         */
        private void changeTips(string tips) {

            // Blank text is ignored, so the label keeps its previous message.
            if (tips == null || tips.Trim() == "") {
                return;
            }
            // Called from the worker thread, so the label is changed on the UI thread through
            // Invoke. The call blocks until the UI thread has applied the text.
            this.lbMSG.Invoke(new EventHandler(delegate { this.lbMSG.Text = tips; })); 
        }

        /**
         * 判断路径是否位于指定目录之内
         */
        private static bool isUnderFolder(string baseFolder, string path)
        {
            try
            {
                // A trailing separator is added so that a sibling folder sharing the prefix does
                // not match: with base C:\a\KP the prefix becomes C:\a\KP\, so C:\a\KP2\x.dll
                // fails. GetFullPath resolves ".." first, so C:\a\KP\..\x.dll becomes C:\a\x.dll
                // and fails as well.
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that GetFullPath rejects counts as outside the folder.
                return false;
            }
        }
        /**
         * 开票软件是否下载文件结果，进行相应处理，和组装信息
         */
        private string analasysDownloadInfo()
        {
            // Returns "2" only when DownloadStatus is "2" and every listed file in the KP, ZSJC
            // and DC sections exists and matches its CRC. Every other case returns an empty
            // string, which makes beginInstall stop.
            string resultdown = "";//下载结果  1启动升级下载 2开显示退出下载 3 结束 0默认值 
            //文件没有及时保存，再次校验
            bool isOk = true;

            string updateFilesPath = rootKPPath + "\\UpdateFiles";
            string downloadFile = updateFilesPath + "\\downloadInfo.xml";
            // With no download record there is nothing to install.
            if (!File.Exists(downloadFile))
            {
                return resultdown;
            }

            try
            {
                XmlDocument xmlDow = new XmlDocument();
                // The document is read fresh from disk. Status changes made to xmlDowNode below
                // stay in this copy; this method never saves them.
                xmlDow.LoadXml(upUtil.getFileContent(downloadFile));

                XmlNode xmlDowNode = xmlDow.SelectSingleNode("KPRJ/DownloadStatus");
                // Only a finished download (status "2") is processed. Status "1", set after a
                // failed check, and "3", set after a finished install, both return an empty
                // result.
                if (xmlDowNode == null || !xmlDowNode.InnerText.Equals("2"))
                {
                    return resultdown;
                }

                string ver = "";//开票软件版本
                //开票软件
                XmlNode kpVerNode = xmlDow.SelectSingleNode("KPRJ/KP/Version");
                if (kpVerNode != null)
                {
                    ver = kpVerNode.InnerText;
                }
                XmlNode verDescNode = xmlDow.SelectSingleNode("KPRJ/KP/VerDesc");
                if (verDescNode != null)
                {
                    VerDesc = verDescNode.InnerText;
                }
                // Stays empty when the KP version node is missing, which sends every later version
                // test to its non-V4 branch.
                currentVer = ver;
                XmlNode kpNode = xmlDow.SelectSingleNode("KPRJ/KP/FileList");
                if (kpNode != null)
                {
                    // Each child of FileList describes one file through FileName, RelativePath,
                    // CRCValue and DownStatus elements. Any missing element stays an empty string.
                    foreach (XmlNode fileNode in kpNode)
                    {
                        bool fileOk = true;
                        string fileName = "";//文件名
                        string relativePath = "";//相对路径
                        string crc = "";//crc值
                        string downStatus = "";//下载状态
                        foreach (XmlNode item in fileNode.ChildNodes)
                        {
                            switch (item.Name)
                            {
                                case "FileName":
                                    fileName = item.InnerText;
                                    break;
                                case "RelativePath":
                                    relativePath = item.InnerText;
                                    break;
                                case "CRCValue":
                                    crc = item.InnerText;
                                    break;
                                case "DownStatus":
                                    downStatus = item.InnerText;
                                    break;
                                default:
                                    break;
                            }
                        }
                        //fileName不存在
                        string abFileName = updateFilesPath + "\\KP\\" + relativePath;
                        // An entry whose path resolves outside UpdateFiles\KP is logged and
                        // skipped without clearing isOk. It therefore neither blocks the install
                        // nor takes part in it.
                        if (!isUnderFolder(updateFilesPath + "\\KP", abFileName))
                        {
                            Log.LogError("文件路径不在升级目录内:" + relativePath);
                            continue;
                        }
                        // A missing or corrupt file is marked "0" in the saved XML through
                        // changeDownloadNodeStatus, and a corrupt file is also deleted, so it has
                        // to be downloaded again. isOk then sets the whole record back to "1" at
                        // the end.
                        if (!File.Exists(abFileName))
                        {
                            changeDownloadNodeStatus("KP", relativePath, "0");
                            xmlDowNode.InnerText = "1";
                            fileOk = false;
                        }//CRC效验不一致
                        else if (!upUtil.compareFileCRC(abFileName, crc))
                        {
                            File.Delete(abFileName);
                            changeDownloadNodeStatus("KP", relativePath, "0");
                            xmlDowNode.InnerText = "1";
                            fileOk = false;
                        }
                        else
                        {
                            fileOk = true;
                            // Verified files are marked "2" on disk. Each mark saves the XML once.
                            if (downStatus != "2")
                            {
                                changeDownloadNodeStatus("KP", relativePath, "2");
                            }
                        }

                        if (fileOk)
                        {
                            Log.LogDebug("relativePath:" + relativePath);
                            // The prefix decides the target. "system\drv\a.sys" becomes the key
                            // "drv\a.sys" (7 characters removed) for initDriver, "temp\tool.exe"
                            // becomes "tool.exe" (5 removed) for initThirdSoft, and any other path
                            // is kept whole for updateKP. Add throws on a duplicate key, and the
                            // outer catch turns that into an empty result.
                            if (relativePath.StartsWith("system"))
                            {
                                dictCertFiles.Add(relativePath.Substring(7), fileName);
                            }
                            else if (relativePath.StartsWith("temp"))
                            {
                                dictThirdFiles.Add(relativePath.Substring(5), fileName);
                            }
                            else
                            {
                                dictKPFiles.Add(relativePath, fileName);
                            }
                           
                        }
                        else
                        {
                            isOk = false;
                        }
                    }
                }
                XmlNode zsjcVerNode = xmlDow.SelectSingleNode("KPRJ/ZSJC/Version");
                if (zsjcVerNode != null)
                {
                    ZSJCVer = zsjcVerNode.InnerText;
                }
                XmlNode zsJCVerDescNode = xmlDow.SelectSingleNode("KPRJ/ZSJC/VerDesc");
                if (zsJCVerDescNode != null)
                {
                    ZSJCVerDesc = zsJCVerDescNode.InnerText;
                }
                //智税集成
                XmlNode zsjcNode = xmlDow.SelectSingleNode("KPRJ/ZSJC/FileList");
                // Same per-file check as the KP section, against UpdateFiles\ZSJC. Every verified
                // file goes into dictZSJCFiles without prefix routing.
                if (zsjcNode != null)
                {
                    foreach (XmlNode fileNode in zsjcNode)
                    {
                        bool fileOk = true;
                        string fileName = "";//文件名
                        string relativePath = "";//相对路径
                        string crc = "";//crc值
                        string downStatus = "";//下载状态
                        foreach (XmlNode item in fileNode.ChildNodes)
                        {
                            switch (item.Name)
                            {
                                case "FileName":
                                    fileName = item.InnerText;
                                    break;
                                case "RelativePath":
                                    relativePath = item.InnerText;
                                    break;
                                case "CRCValue":
                                    crc = item.InnerText;
                                    break;
                                case "DownStatus":
                                    downStatus = item.InnerText;
                                    break;
                                default:
                                    break;
                            }
                        }
                        //fileName不存在
                        string abFileName = updateFilesPath + "\\ZSJC\\" + relativePath;
                        if (!isUnderFolder(updateFilesPath + "\\ZSJC", abFileName))
                        {
                            Log.LogError("文件路径不在升级目录内:" + relativePath);
                            continue;
                        }
                        if (!File.Exists(abFileName))
                        {
                            changeDownloadNodeStatus("ZSJC", relativePath, "0");
                            xmlDowNode.InnerText = "1";
                            fileOk = false;
                        }//CRC效验不一致
                        else if (!upUtil.compareFileCRC(abFileName, crc))
                        {
                            File.Delete(abFileName);
                            changeDownloadNodeStatus("ZSJC", relativePath, "0");
                            xmlDowNode.InnerText = "1";
                            fileOk = false;
                        }
                        else
                        {
                            fileOk = true;
                            if (downStatus != "2")
                            {
                                changeDownloadNodeStatus("ZSJC", relativePath, "2");//改为下载成功，但未改变状态
                            }
                        }

                        if (fileOk)
                        {
                            dictZSJCFiles.Add(relativePath, fileName);
                        }
                        else
                        {
                            isOk = false;
                        }
                    }
                }

                XmlNode dcVerNode = xmlDow.SelectSingleNode("KPRJ/DC/Version");
                if (dcVerNode != null)
                {
                    DCVer = dcVerNode.InnerText;
                }
                XmlNode dcVerDescNode = xmlDow.SelectSingleNode("KPRJ/DC/VerDesc");
                if (dcVerDescNode != null)
                {
                    DCVerDesc = dcVerDescNode.InnerText;
                }
                //DC
                XmlNode dcNode = xmlDow.SelectSingleNode("KPRJ/DC/FileList");

                // The same check again for UpdateFiles\DC. Later, updateDC only runs the entry
                // whose FileName is OnlineUpdate.exe.
                if (dcNode != null)
                {
                    foreach (XmlNode fileNode in dcNode)
                    {
                        bool fileOk = true;
                        string fileName = "";//文件名
                        string relativePath = "";//相对路径
                        string crc = "";//crc值
                        string downStatus = "";//下载状态
                        foreach (XmlNode item in fileNode.ChildNodes)
                        {
                            switch (item.Name)
                            {
                                case "FileName":
                                    fileName = item.InnerText;
                                    break;
                                case "RelativePath":
                                    relativePath = item.InnerText;
                                    break;
                                case "CRCValue":
                                    crc = item.InnerText;
                                    break;
                                case "DownStatus":
                                    downStatus = item.InnerText;
                                    break;
                                default:
                                    break;
                            }
                        }
                        //fileName不存在
                        string abFileName = updateFilesPath + "\\DC\\" + relativePath;
                        if (!isUnderFolder(updateFilesPath + "\\DC", abFileName))
                        {
                            Log.LogError("文件路径不在升级目录内:" + relativePath);
                            continue;
                        }
                        if (!File.Exists(abFileName))
                        {
                            changeDownloadNodeStatus("DC", relativePath, "0");
                            xmlDowNode.InnerText = "1";
                            fileOk = false;
                        }//CRC效验不一致
                        else if (!upUtil.compareFileCRC(abFileName, crc))
                        {
                            File.Delete(abFileName);
                            changeDownloadNodeStatus("DC", relativePath, "0");
                            xmlDowNode.InnerText = "1";
                            fileOk = false;
                        }
                        else
                        {
                            fileOk = true;
                            if (downStatus != "2")
                            {
                                changeDownloadNodeStatus("DC", relativePath, "2");//改为下载成功，但未改变状态
                            }
                        }

                        if (fileOk)
                        {
                            dictDCFiles.Add(relativePath, fileName);
                        }
                        else
                        {
                            isOk = false;
                        }
                    }
                }

                // One bad file in any section resets the stored status to "1" and stops the whole
                // update, even when the other sections verified.
                if (!isOk) {
                    chaneDownloadInfoStatus("1");
                    return resultdown;
                }
                // The in-memory status is still "2" here, because it only changes when a file
                // fails.
                resultdown = xmlDowNode.InnerText;
            }
            catch (Exception e)
            {
                Log.LogError("analasysDownloadInfo error:" + e.ToString());
                // Malformed XML, a read failure and a duplicate key all end here, leaving nothing
                // to install.
                resultdown = "";
            }
            return resultdown;

        }

        /**
         * 改变下载状态
         */
        private void changeDownloadNodeStatus(string node, string fileName, string status)
        {
            // Reloads downloadInfo.xml on every call, so changes saved by earlier calls are kept.
            // It saves immediately after the first matching entry.
            string updateFilesPath = rootKPPath + "\\UpdateFiles";
            string downloadFile = updateFilesPath + "\\downloadInfo.xml";
            if (!File.Exists(downloadFile))
            {
                return;
            }
            try
            {
                XmlDocument xmlDow = new XmlDocument();
                xmlDow.LoadXml(upUtil.getFileContent(downloadFile));

                // node is the section name (KP, ZSJC or DC). A missing section leaves the file
                // untouched.
                string xPath = "KPRJ/" + node + "/FileList";
                XmlNode xmlNode = xmlDow.SelectSingleNode(xPath);
                if (xmlNode == null) {
                    return;
                }

                foreach (XmlNode fileNode in xmlNode.ChildNodes)
                {
                    string xmfileName = "";//文件名
                    XmlNode downStatusNode = null;//下载状态
                    foreach (XmlNode item in fileNode.ChildNodes)
                    {
                        switch (item.Name)
                        {
                            case "RelativePath":
                                xmfileName = item.InnerText;
                                break;
                            case "DownStatus":
                                downStatusNode = item;
                                break;
                            default:
                                break;
                        }
                    }
                    // Despite the parameter name, the match is on RelativePath, and only entries
                    // with a DownStatus element count. With no match, nothing is written.
                    if (downStatusNode != null && xmfileName.Equals(fileName)) {
                        
                        downStatusNode.InnerText = status;
                        upUtil.saveFile(downloadFile, xmlDow.InnerXml);
                        return;
                    }
                }
               
            }
            catch (Exception e)
            {
                Log.LogError(e.ToString());
            }
        }
        /***
         * 更新开票软件
         */
        private void updateKP(string destPath, bool IsCopyUpdate = false, bool isKillPro = true)
        {
            // Copies only the verified KP files whose key starts with "app". destPath is the
            // install folder; beginInstall passes the parent of the executable's folder.
            if (dictKPFiles.Count < 1)
            {
                return;
            }
            try
            {
               
                foreach (KeyValuePair<string, string> item in dictKPFiles)
                {
                    //文件不存在或者skfp.update.exe，进行返回
                    string srcFile = rootKPPath + "\\UpdateFiles\\KP\\" + item.Key;
                    if (!File.Exists(srcFile))
                    {
                        continue;
                    }
                    // Keys without the "app" prefix are ignored here. Keys with it lose four
                    // characters, so "app\bin\x.dll" is copied to destPath\bin\x.dll.
                    if (item.Key.StartsWith("app"))
                    {
                        // The updater's own executable is replaced only when IsCopyUpdate is true,
                        // and beginInstall never passes true.
                        if (item.Key.Contains("skfp.update.exe"))
                        {
                            if (!IsCopyUpdate)
                            {
                                continue;
                            }
                        }
                        string destFile = destPath + "\\" + item.Key.Substring(4);
                        if (!isUnderFolder(destPath, destFile))
                        {
                            Log.LogError("目标路径不在安装目录内:" + item.Key);
                            continue;
                        }
                        // Missing subfolders are created so that nested relative paths can be
                        // copied.
                        if (!Directory.Exists(Path.GetDirectoryName(destFile)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                        }
                        try
                        {
                            File.Copy(srcFile, destFile, true);
                        }
                        catch (Exception e)
                        {
                            // With isKillPro (the default), a failed copy is retried once straight
                            // away. A second failure fills arr_Ex, clears kpUpScuess and is
                            // rethrown, which ends the loop, so later files are not copied.
                            if (isKillPro)
                            {
                                Log.LogDebug("向" + destFile + "第一次拷贝失败!异常：" + e.Message);
                                Log.LogDebug("检查文件是否被占用");
                                try
                                {
                                    File.Copy(srcFile, destFile, true);
                                }
                                catch (Exception es)
                                {
                                    arr_Ex[0] = srcFile;
                                    arr_Ex[1] = destFile;
                                    arr_Ex[2] = es.Message;
                                    kpUpScuess = false;
                                    throw es;
                                }
                                
                            }
                            // Without isKillPro, the first failure is rethrown and arr_Ex is left
                            // unchanged.
                            if (!isKillPro) { throw e; }
                        }
                    }


                }
               
            }
            catch (Exception e)
            {
                // Logged and rethrown so that beginInstall can clear kpUpScuess.
                Log.LogError("updateKP  error:" + e.ToString());
                throw;
            }
        }
        /***
         * 更新智税集成
         */
        private void updateZSJC()
        {
            // Copies the verified integration files into the bin folder under the executable's
            // folder.
            if (dictZSJCFiles.Count < 1)
            {
                return;
            }
            try
            {

                foreach (KeyValuePair<string, string> item in dictZSJCFiles)
                {
                    string srcFile = rootKPPath + "\\UpdateFiles\\ZSJC\\" + item.Key;
                    if (!File.Exists(srcFile))
                    {
                        continue;
                    }
                    // The target name comes from the entry's FileName, not its relative path. A
                    // nested source file therefore lands directly under bin unless FileName itself
                    // contains a subfolder.
                    string destFile = rootKPPath + "\\bin\\" + item.Value;
                    if (!isUnderFolder(rootKPPath + "\\bin", destFile))
                    {
                        Log.LogError("目标路径不在安装目录内:" + item.Value);
                        continue;
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(destFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                    }
                    try
                    {
                        // Any copy failure fills arr_Ex, clears kpUpScuess and stops the loop.
                        // beginInstall then returns before the DC step.
                        File.Copy(srcFile, destFile, true);
                    }
                    catch (Exception e)
                    {
                        arr_Ex[0] = srcFile;
                        arr_Ex[1] = destFile;
                        arr_Ex[2] = e.Message;
                        kpUpScuess = false;
                        throw e;
                    }
                }

            }
            catch (Exception e)
            {
                Log.LogError("updateZSJC  error:" + e.ToString());
                throw e;
            }
        }
        /***
         * 
         * 升级底层
         */
        private void updateDC()
        {
            // DC files are not copied. Only the first existing entry named OnlineUpdate.exe is
            // run, and the method waits for it to exit.
            if (dictDCFiles.Count < 1)
            {
                return;
            }
            try
            {
                foreach (KeyValuePair<string, string> item in dictDCFiles)
                {
                    
                    string srcFile = rootKPPath + "\\UpdateFiles\\DC\\" + item.Key;
                    //执行底层升级工具-静默升级
                    if (item.Value.Equals("OnlineUpdate.exe") && File.Exists(srcFile))
                    {
                        // With isDC set, a non-zero exit code or a start failure clears
                        // dcUpScuess. runProcess catches its own errors, so this call does not
                        // throw.
                        runProcess(srcFile, true, true);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError("updateDC  error:" + e.ToString());
                throw;
            }
        }

        /**
         * 更新第三方程序
         */
        private void updateThirdSoft()
        {
            // Reads UpdateDesc.xml, which initThirdSoft has just copied into Automation\ThirdSoft,
            // and runs the programs it lists: every child of ExecFilesBegin in document order,
            // then every child of ExecFilesEnd. Any error is only logged.
            try
            {
                string currentFile = rootKPPath + "\\Automation\\ThirdSoft\\UpdateDesc.xml";
                if (!File.Exists(currentFile))
                {
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(currentFile);

                XmlNode runMainNode = doc.SelectSingleNode("Configuration/runMain");
                if (runMainNode != null)
                {
                    // runMain "0" stops runKPMainProcess from launching the main program after the
                    // update.
                    if (runMainNode.InnerText == "0")
                    {
                        isRunMain = false;
                    }
                }

                XmlNode firstXml = doc.SelectSingleNode("Configuration/ExecFilesBegin");
                //开始执行某些程序
                if (firstXml != null)
                {
                    foreach (XmlNode item in firstXml.ChildNodes)
                    {
                        // The flag is passed to runProcess as its waitForExit argument. An entry
                        // with ignoreresult="1" is therefore waited for, and every other entry is
                        // started without waiting.
                        bool ignoreresult = false;//是否忽略执行结果
                        try
                        {

                            ignoreresult = false;
                            // Attributes is null for non-element children such as comments. The
                            // resulting NullReferenceException is caught and the flag stays false.
                            if (item.Attributes["ignoreresult"] != null)
                            {
                                if (item.Attributes["ignoreresult"].Value == "1")
                                {
                                    ignoreresult = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.LogError("ignoreresult:" + ex.ToString());
                            ignoreresult = false;
                        }

                        // Everything up to the first backslash is dropped, so "temp\tool\a.exe"
                        // runs Automation\ThirdSoft\tool\a.exe. Without a backslash, IndexOf
                        // returns -1 and the start index becomes 0, so the whole text is kept.
                        string currentExePath = rootKPPath + "\\Automation\\ThirdSoft\\" + item.InnerText.Substring(item.InnerText.IndexOf('\\') + 1);
                        // Entries that resolve outside Automation\ThirdSoft are logged and
                        // skipped. A missing program is skipped silently by runProcess.
                        if (!isUnderFolder(rootKPPath + "\\Automation\\ThirdSoft", currentExePath))
                        {
                            Log.LogError("程序路径不在三方程序目录内:" + item.InnerText);
                            continue;
                        }
                        runProcess(currentExePath, ignoreresult);
                    }
                }

                XmlNode lastXml = doc.SelectSingleNode("Configuration/ExecFilesEnd");
                if (lastXml != null)
                {
                    // Handled the same way as the ExecFilesBegin list, after all of those programs
                    // have been started.
                    foreach (XmlNode item in lastXml.ChildNodes)
                    {
                        bool ignoreresult = false;//是否忽略执行结果
                        try
                        {

                            ignoreresult = false;
                            if (item.Attributes["ignoreresult"] != null)
                            {
                                if (item.Attributes["ignoreresult"].Value == "1")
                                {
                                    ignoreresult = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.LogError("ignoreresult:" + ex.ToString());
                            ignoreresult = false;
                        }

                        string currentExePath = rootKPPath + "\\Automation\\ThirdSoft\\" + item.InnerText.Substring(item.InnerText.IndexOf('\\') + 1);
                        if (!isUnderFolder(rootKPPath + "\\Automation\\ThirdSoft", currentExePath))
                        {
                            Log.LogError("程序路径不在三方程序目录内:" + item.InnerText);
                            continue;
                        }
                        runProcess(currentExePath, ignoreresult);
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError(e.ToString());
            }
        }
        /**
         * 初始化driver
         */
        private void initDriver()
        {
            // Copies the verified "system" files into Automation\drivers, keeping their
            // subfolders.
            string srcFilePath = rootKPPath + "\\UpdateFiles\\KP\\system";
            if (!Directory.Exists(srcFilePath))
            {
                return;
            }
            if (dictCertFiles.Count < 1)
            {
                return;
            }
            string destPath = rootKPPath + "\\Automation\\drivers";
            foreach (KeyValuePair<string, string> item in dictCertFiles)
            {
                string srcFile = srcFilePath + "\\" + item.Key;
                string destFile = destPath + "\\" + item.Key;
                if (!File.Exists(srcFile))
                {
                    continue;
                }
                // Both source and target must stay inside their folders, so keys that climb out
                // with ".." are skipped.
                if (!isUnderFolder(srcFilePath, srcFile) || !isUnderFolder(destPath, destFile))
                {
                    Log.LogError("文件路径不在驱动目录内:" + item.Key);
                    continue;
                }
                // The folder part is cut at the last backslash and created when missing.
                string tmpPath = destFile.Substring(0, destFile.LastIndexOf("\\"));
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }
                // There is no catch here. A copy error propagates to beginInstall, which clears
                // kpUpScuess.
                File.Copy(srcFile, destFile, true);
            }
        }
        /**
         * 初始化第三方程序
         */
        private bool initThirdSoft()
        {
            // Returns true only when the temp folder, its UpdateDesc.xml and at least one verified
            // temp file exist and every copy succeeds. beginInstall runs updateThirdSoft only in
            // that case.
            string srcFilePath = rootKPPath + "\\UpdateFiles\\KP\\temp";
            if (!Directory.Exists(srcFilePath))
            {
                return false;
            }
            if (!File.Exists(srcFilePath + "\\UpdateDesc.xml"))
            {
                return false;
            }

            if (dictThirdFiles.Count < 1)
            {
                return false;
            }
            try
            {
                string destPath = rootKPPath + "\\Automation\\ThirdSoft";
                foreach (KeyValuePair<string, string> item in dictThirdFiles)
                {
                    string srcFile = rootKPPath + "\\UpdateFiles\\KP\\temp\\" + item.Key;
                    string destFile = destPath + "\\" + item.Key;
                    // Skipped entries do not make the result false.
                    if (!isUnderFolder(srcFilePath, srcFile) || !isUnderFolder(destPath, destFile))
                    {
                        Log.LogError("文件路径不在三方程序目录内:" + item.Key);
                        continue;
                    }
                    string tmpPath = destFile.Substring(0, destFile.LastIndexOf("\\"));
                    Log.LogDebug("srcFile:" + srcFile + "   destFile:" + destFile);
                    if (!Directory.Exists(tmpPath))
                    {
                        Directory.CreateDirectory(tmpPath);
                    }
                    // A missing source file throws here. The catch then returns false and no
                    // third-party program is run.
                    File.Copy(srcFile, destFile, true);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.LogError("initThirdSoft  error:" + e.ToString());
            }
            return false;
        }

        public string GetVerOfCoreDll(string path)
        {
            // tag counts completed steps, so the logged number shows where the read failed. 0
            // means the file could not be read or loaded. 2 means the type was not found, so the
            // property lookup failed. 3 means the property was missing, could not be read or
            // returned null. In every failure case null is returned.
            int tag = 0;
            try
            {
                // Loading from bytes reads the file once and does not keep it open.
                var assembly = System.Reflection.Assembly.Load(System.IO.File.ReadAllBytes(path));
                tag++;
                var type = assembly.GetType("Alritec.Framework.Plugin.Core.Util.ProductName");
                tag++;
                System.Reflection.PropertyInfo propertyInfo = type.GetProperty("innerVersion");
                tag++;
                string ver = propertyInfo.GetValue(this, null).ToString();
                tag++;
                return ver;
            }
            catch (Exception ex)
            {
                Log.LogDebug("获取版本号失败：" + path);
                Log.LogDebug(tag + ":" + ex.Message);
                return null;
            }
        }
        //结束主程序
        private void KillProcess()
        {
            // currentVer must already have been set by analasysDownloadInfo. V4 stops one pair of
            // shell processes, and any other version stops the other pair.
            if (currentVer.ToUpper().StartsWith("V4"))
            {
                killProByName("qdfpzs.exe");
                killProByName("qdfpzs");
                killProByName("qdfpzsShell.exe");
                killProByName("qdfpzsShell");
            }
            else
            {
                killProByName("skfpShell.exe");
                killProByName("skfpShell");
                killProByName("skfp.exe");
                killProByName("skfp");
            }
            
            // Each name is tried both with and without the .exe extension.
            killProByName("MainExecute");
            killProByName("Alritec.Framework.Startup");
            killProByName("MainExecute.exe");
            killProByName("Alritec.Framework.Startup.exe");
            killProByName("FastInvoice");
            killProByName("FastInvoiceAssist");
            killProByName("FastInvoice.exe");
            killProByName("FastInvoiceAssist.exe");

            // Further programs that are stopped before files are replaced, again listed in both
            // forms.
            string[] procList = {"InvSrv.exe", "EasyInv.exe","EasyInvoiceMain.exe", "pwyfastinvoice.exe",
                "invoiceframe.exe", "Xforceplus.exe", "coreskp.exe", "coreskpdata.exe","YHYCS.exe",
                "CDMS.exe", "ServerPro.exe", "MakeInvoice.exe", "ServyouInvoiceCollector.exe",
                "ServyouInvoice.exe", "seryouMaintSvc.exe","InvSrv", "EasyInv","EasyInvoiceMain",
                "pwyfastinvoice","invoiceframe", "Xforceplus", "coreskp","coreskpdata", "YHYCS",
                "CDMS", "ServerPro", "MakeInvoice", "ServyouInvoiceCollector","ServyouInvoice",
                "seryouMaintSvc","ETaxCloudSync", "ETaxCloudSync.exe","JspBaseIpcServer","JspBaseIpcServer.exe"
            , "MainExecuteX","MainExecuteX.exe","ServyouInvoice", "ServyouInvoice.exe"};

            foreach (string item in procList)
            {
                killProByName(item);
            }
        }
        private void killProByName(string proName)
        {
            try
            {
                // Every process with the given name is killed. A kill failure is logged per
                // process, so the remaining processes are still tried.
                Process[] psArr = Process.GetProcessesByName(proName);
                if (psArr == null || psArr.Length == 0)
                {
                    return;
                }
                foreach (Process item in psArr)
                {
                    try
                    {
                        item.Kill();
                    }
                    catch (Exception e)
                    {
                        Log.LogError("killProByName error:" + e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError("killProByName error:" + e.ToString());
            }
        }

        /// <summary>
        /// Recursively copies srcFolder into destFolder, overwriting existing files. Any folder
        /// named UpdateFiles and any path containing .svn are skipped. An error is logged inside
        /// the call where it happens, so the rest of that folder is skipped while the parent call
        /// carries on.
        /// </summary>
        private void deepCopy(string srcFolder, string destFolder)
        {
            if (!Directory.Exists(srcFolder))
            {
                return;
            }
            try
            {
                if (!Directory.Exists(destFolder))
                {
                    Directory.CreateDirectory(destFolder);
                }
                string[] files = Directory.GetFiles(srcFolder);
                if (files != null && files.Length != 0)
                {
                    foreach (string file in files)
                    {
                        System.IO.File.Copy(file, destFolder + "\\" + Path.GetFileName(file), true);
                    }
                }

                string[] paths = Directory.GetDirectories(srcFolder);
                if (paths != null && paths.Length != 0)
                {
                    foreach (string path in paths)
                    {
                        // Only a folder named exactly UpdateFiles is skipped, at any depth. The
                        // .svn test matches anywhere in the full path.
                        if (Path.GetFileName(path).Equals(@"UpdateFiles"))
                        {
                            continue;
                        }
                        if (path.Contains(@".svn"))
                        {
                            continue;
                        }
                        // The target subfolder name is the text after the last backslash of the
                        // source path.
                        deepCopy(path, destFolder + "\\" + path.Substring(path.LastIndexOf("\\") + 1));
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError("deepCopy  error:" + e.ToString());
            }
        }
        /**
         * 运行对应的程序
         */
        private void runProcess(string fileFullName, bool waitForExit, bool isDC = false, string strPars = "")
        {
            // A null or missing file is skipped without logging.
            if (fileFullName == null || !File.Exists(fileFullName))
            {
                return;
            }
            Log.LogDebug("runProcess:" + fileFullName + "  waitForExit:" + waitForExit + "  strPars:" + waitForExit);
            try
            {
                Process pro = new Process();
                pro.StartInfo.FileName = fileFullName;
                if (!string.IsNullOrWhiteSpace(strPars))
                {
                    pro.StartInfo.Arguments = strPars;
                }
                // The program is started directly, with no window and no redirected streams.
                pro.StartInfo.CreateNoWindow = true;  //不显示程序窗口            
                pro.StartInfo.ErrorDialog = false;
                pro.StartInfo.RedirectStandardError = false;
                pro.StartInfo.RedirectStandardOutput = false;
                pro.StartInfo.RedirectStandardInput = false;
                pro.Start();
                // Exit codes are read only when waiting. A program that is started without waiting
                // always counts as a success.
                if (waitForExit)
                {
                    pro.WaitForExit();//阻塞直到程序执行完
                    // Only DC runs record a non-zero exit code. For other programs the code is
                    // just logged.
                    if (pro.ExitCode != 0)  //进程退出码 不等于0 保错
                    {
                        if (isDC)
                        {
                            dcUpScuess = false;
                        }

                    }
                    Log.LogDebug("runProcess   exitcode:" + pro.ExitCode);
                }

            }
            catch (Exception e)
            {
                Log.LogError("runProcess  error:" + e.ToString());
                // Start failures are logged and swallowed, so callers never see an exception from
                // this method.
                if (isDC)
                {
                    dcUpScuess = false;
                }
            }
            Log.LogDebug("runProcess over");
        }
        /**
         * 运行开票主体程序
         */
        private void runKPMainProcess()
        {
            // Called on the UI thread by the completion handler. It does nothing when
            // UpdateDesc.xml set runMain to "0" or when the dialog runs without UI.
            if (!isRunMain)
            {
                Log.LogDebug("启动开票软件：无需启动开票");
                return;
            }
            if (!bShowUI)
            {
                Log.LogDebug("启动开票软件：组件无需启动开票");
                return;
            }

            // A V4 version launches its shell with the caller's QPTPars arguments. Any other
            // version launches the other shell with no arguments. Neither launch is waited for.
            if (currentVer.ToUpper().StartsWith("V4"))
            {
                string currentFile = rootKPPath + "\\qdfpzsShell.exe";
                Log.LogDebug("启动全票通：" + currentFile);
                if (File.Exists(currentFile))
                {
                    Log.LogDebug("启动全票通");
                    runProcess(currentFile, false, false, QPTPars);
                }
            }
            else
            {
                string currentFile = rootKPPath + "\\skfpShell.exe";
                Log.LogDebug("启动开票软件：" + currentFile);
                if (File.Exists(currentFile))
                {
                    Log.LogDebug("启动开票软件");
                    runProcess(currentFile, false, false);
                }
            }
            
        }

        /// <summary>
        /// 改变DownloadInfo状态
        /// </summary>
        /// <param name="status"></param>
        private void chaneDownloadInfoStatus(string status)
        {

            // Overwrites KPRJ/DownloadStatus on disk. Callers pass "1" after a failed check and
            // "3" after a finished install, and analasysDownloadInfo ignores both values on the
            // next run.
            string updateFilesPath = rootKPPath + "\\UpdateFiles";
            string downloadFile = updateFilesPath + "\\downloadInfo.xml";
            if (!File.Exists(downloadFile))
            {
                return;
            }
            try
            {
                XmlDocument xmlDow = new XmlDocument();
                xmlDow.LoadXml(upUtil.getFileContent(downloadFile));
                XmlNode xmlDowNode = xmlDow.SelectSingleNode("KPRJ/DownloadStatus");
                if (xmlDowNode == null)
                {
                    return;
                }
                xmlDowNode.InnerText = status;
                upUtil.saveFile(downloadFile, xmlDow.InnerXml);

            }
            catch (Exception e)
            {
                Log.LogError(e.ToString());
            }
        }

        //升级开始
        private void beginInstall()
        {
            // Runs on the worker thread. The record is checked first, then processes are stopped,
            // then files are replaced. Only when every step succeeds is the record marked "3" and
            // the new version written to the registry. Early returns leave kpUpScuess as it is,
            // and the completion handler decides what to do from that value.
            try
            {
                // Waits one second before showing the first status message.
                Thread.Sleep(1000);

                changeTips("正在检验更新文件...");
     
                //分析下载结果                
                string downStatus;//开票软件是否下载文件结果

                Log.LogDebug("分析下载结果 new 256");
                PropertyUtil.LoadProperty();
                downStatus = analasysDownloadInfo();
                // If nothing was downloaded or the check failed, the method returns with
                // kpUpScuess still true, so the completion handler simply launches the main
                // program.
                if (downStatus != "2") {//不是下载结果
                    return;
                }
                // A verified record with no files also ends here and leads to a normal launch.
                if (dictKPFiles.Count < 1 && dictZSJCFiles.Count < 1 && dictDCFiles.Count < 1 &&
                    dictCertFiles.Count < 1 && dictThirdFiles.Count < 1) {
                    return;
                }
                //关闭相关进程
                changeTips("正在关闭相关进程...");
                // Programs are stopped before any copy so their files can be overwritten.
                // KillProcess relies on the currentVer value set above.
                KillProcess();
                try
                {
                    // The caller's program is stopped under both its file name and its name
                    // without extension; for example, C:\x\call.exe gives "call.exe" and "call".
                    if (!string.IsNullOrWhiteSpace(ZsjcCallProPath))
                    {
                        if (!string.IsNullOrWhiteSpace(Path.GetFileName(ZsjcCallProPath)))
                        {
                            killProByName(Path.GetFileName(ZsjcCallProPath));
                        }

                        if (!string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(ZsjcCallProPath)))
                        {
                            killProByName(Path.GetFileNameWithoutExtension(ZsjcCallProPath));
                        }
                    }
                }
                catch (Exception es)
                {
                    Log.LogError("更新Z" + es.ToString());
                }
            
                string kpName = "开票软件";
                // The display name used in the tips depends on whether the version starts with V4.
                if (currentVer.ToUpper().StartsWith("V4"))
                {
                    kpName = "全票通";
                }
                Log.LogDebug("更新" + kpName);
                changeTips("正在更新" + kpName + "...");
                

                 //更新开票软件
                try
                {
                    // For non-V4 versions, the App Paths registry entry is given the install
                    // folder, which is the parent of the executable's folder. A failure is only
                    // logged.
                    RepairCurReg(Path.GetDirectoryName(rootKPPath));//修复注册表
                }
                catch (Exception e)
                {
                    Log.LogError(kpName + "更新注册表1失败" + e.Message);
                }
                string exceptionMsg = "";
                try
                {
                    // These server processes are stopped separately, and any error is ignored.
                    killProByName("HttpServerForDK");
                    killProByName("HttpServerForDK.exe");
                }
                catch
                {
                }
                // The code waits three seconds after stopping processes before deleting
                // TaxCardX.dll.
                Thread.Sleep(3000);
                try
                {
                    // A delete failure keeps its message for the in-use check below.
                    File.Delete(Path.Combine(rootKPPath, "TaxCardX.dll"));
                }
                catch (Exception eTax)
                {
                    exceptionMsg = eTax.Message;
                    Log.LogError("TaxCardX.dll操作失败：" + eTax.Message);
                }
                // If the DLL survives the delete, the update stops before any copy. The ":无法访问"
                // text appended to the message is one of the markers the completion handler looks
                // for, so the user is told the file is in use.
                if (File.Exists(Path.Combine(rootKPPath, "TaxCardX.dll")))
                {
                    arr_Ex[0] = Path.Combine(rootKPPath, "TaxCardX.dll");
                    arr_Ex[1] = Path.Combine(rootKPPath, "TaxCardX.dll");
                    arr_Ex[2] = exceptionMsg + ":无法访问";
                    kpUpScuess = false;
                    return;
                }
                try
                {
                    // Main-program files go to the parent of the executable's folder. A failure
                    // here clears kpUpScuess, but the following steps still run.
                    updateKP(Directory.GetParent(rootKPPath).FullName);
                    initDriver();
                }
                catch (Exception e)
                {
                    kpUpScuess = false;
                    Log.LogError(kpName + "更新失败" + e.Message);
                }
           
                Log.LogDebug("更新zsjc和dc");
                try
                {
                    // An integration failure stops the update at once. kpUpScuess is already
                    // false, so the completion handler shows the error.
                    updateZSJC();
                }
                catch (Exception e)
                {
                    kpUpScuess = false;
                    changeTips("智税集成更新失败，请重试...");
                    Log.LogError("智税集成更新失败" + e.Message);
                    return;
                }
                try
                {
                    // A non-zero exit from the DC tool is only reported as a tip. If updateDC
                    // throws, the method returns without touching kpUpScuess, so the main program
                    // is still launched.
                    updateDC();
                    if (!dcUpScuess)
                    {
                        changeTips("底层更新失败，请重试...");
                        Log.LogError("执行底层升级工具升级底层失败");
                    }
                }
                catch (Exception e)
                {
                    changeTips("底层更新失败，请重试...");
                    Log.LogError("底层更新失败" + e.Message);
                    return;
                }
                //注册国密

                try
                {
                    // V3 registers one COM DLL and V4 another, through RegAsm.exe with /codebase
                    // /silent. The registration process is started but not waited for, so the
                    // success log only means it started.
                    if (currentVer.ToUpper().StartsWith("V3"))
                    {
                        Log.LogDebug("注册SM4");
                        if (File.Exists(Path.Combine(rootKPPath, "RegAsm.exe")) && File.Exists(Path.Combine(rootKPPath, "gmwrapper.dll")))
                        {
                            string regAsmFile = Path.Combine(rootKPPath, "RegAsm.exe");
                            string gmFile = Path.Combine(rootKPPath, "gmwrapper.dll");
                            Process pro = new Process();
                            pro.StartInfo.FileName = regAsmFile;
                            pro.StartInfo.CreateNoWindow = true;  //不显示程序窗口         
                            pro.StartInfo.Arguments = "\"" + gmFile + "\" /codebase /silent";
                            pro.StartInfo.ErrorDialog = false;
                            pro.StartInfo.RedirectStandardError = false;
                            pro.StartInfo.RedirectStandardOutput = false;
                            pro.StartInfo.RedirectStandardInput = false;
                            pro.Start();
                            Log.LogDebug("注册成功");
                        }
                        else
                        {
                            Log.LogDebug("没有RegAsm.exe或者gmwrapper.dll");
                        }
                    }
                    if (currentVer.ToUpper().StartsWith("V4"))
                    {
                        Log.LogDebug("注册AlipayInvoice");
                        if (File.Exists(Path.Combine(rootKPPath, "RegAsm.exe")) && File.Exists(Path.Combine(rootKPPath, "AlipayInvoice.dll")))
                        {
                            string regAsmFile = Path.Combine(rootKPPath, "RegAsm.exe");
                            string gmFile = Path.Combine(rootKPPath, "AlipayInvoice.dll");
                            Process pro = new Process();
                            pro.StartInfo.FileName = regAsmFile;
                            pro.StartInfo.CreateNoWindow = true;  //不显示程序窗口         
                            pro.StartInfo.Arguments = "\"" + gmFile + "\" /codebase /silent";
                            pro.StartInfo.ErrorDialog = false;
                            pro.StartInfo.RedirectStandardError = false;
                            pro.StartInfo.RedirectStandardOutput = false;
                            pro.StartInfo.RedirectStandardInput = false;
                            pro.Start();
                            Log.LogDebug("注册成功AlipayInvoice");
                        }
                        else
                        {
                            Log.LogDebug("没有RegAsm.AlipayInvoice.dll");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.LogDebug("注册失败" + e.ToString());
                }
                Log.LogDebug("thirdsoft");
                // Third-party programs run only when initThirdSoft has copied all of their files.
                if (initThirdSoft())
                {
                    updateThirdSoft();
                }
                // Any earlier main-program failure skips the database update, the "3" mark and the
                // registry version. The record therefore stays at "2", and the next start attempts
                // the install again.
                if (!kpUpScuess)
                {
                    changeTips(kpName + "更新失败，请重试...");
                    return;
                }
                //更新数据库
                Log.LogDebug("更新数据库");
                upUtil.updateDB();
                // Marking the record "3" makes later starts skip the install.
                chaneDownloadInfoStatus("3");//完成
                Log.LogDebug("更新注册表");
                try
                {
                    // Writing the version to the registry may fail without failing the update.
                    changeKPVerison();
                }
                catch (Exception e)
                {
                    Log.LogDebug("更新注册表出现问题");
                    Log.LogDebug(e.Message);
                }
                // The result dialog is shown modally on the UI thread through Invoke. The worker,
                // and with it the completion handler, waits until the user closes the dialog.
                this.Invoke(new EventHandler(delegate
                {
                    if (bShowUI)
                    {
                        VerDesc dlg = new VerDesc(dcUpScuess, li_ErrorTaxCode, currentVer);
                        dlg.ShowDialog();
                    }

                    this.TopMost = true;
                }));

            }
            catch (Exception e)
            {
                Log.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Writes currentVer as the Version value of the App Paths keys under HKEY_LOCAL_MACHINE.
        /// Does nothing when currentVer is blank.
        /// </summary>
        private void changeKPVerison(string TaxMachine="")
        {
            if (string.IsNullOrWhiteSpace(currentVer))
            {
                return;
            }
            if (currentVer.ToUpper().StartsWith("V4"))
            {
                RegistryKey aisinoqtt = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\qdfpzs.exe", true);
                aisinoqtt.SetValue("Version", currentVer);
                aisinoqtt.Close();
            }
            else
            {
                try
                {
                    RegistryKey fwkpRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe", true);
                    if (fwkpRegistryKey != null)
                    {
                        if (string.IsNullOrWhiteSpace(TaxMachine))
                        {
                            // Without a TaxMachine argument, the subkey name is built as code +
                            // "." + machine from the key's values; for example, code "A1" and
                            // machine "0" give "A1.0".
                            TaxMachine = fwkpRegistryKey.GetValue("code")?.ToString() + "." + fwkpRegistryKey.GetValue("machine")?.ToString();
                        }
                        RegistryKey fwkpMachineRegistryKey = fwkpRegistryKey.OpenSubKey(TaxMachine, true);
                        // The parent key and the subkey both receive the version only when the
                        // subkey exists. Errors in this block are only logged.
                        if (fwkpMachineRegistryKey != null)
                        {
                            fwkpRegistryKey.SetValue("Version", currentVer);
                            fwkpMachineRegistryKey.SetValue("Version", currentVer);

                            fwkpMachineRegistryKey.Close();
                        }
                        fwkpRegistryKey.Close();
                    }
                }
                catch (Exception e)
                {
                    Log.LogDebug("更新注册表出现问题OLD");
                    Log.LogDebug(e.Message);
                }

                // This key is updated for every non-V4 version outside the try above, so an error
                // here reaches the catch in beginInstall around this call.
                RegistryKey aisinoskfpRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\alritec.skfp.exe", true);
                aisinoskfpRegistryKey.SetValue("Version", currentVer);
                aisinoskfpRegistryKey.Close();
            }



        }

        #region 事件
        /// <summary>
        /// Runs the whole install on the worker thread. beginInstall catches its own exceptions.
        /// </summary>
        private void backGroundWork_doWork(object obj, DoWorkEventArgs e)
        {
            beginInstall();
        }

        private void backGroundWork_ProgressChanged(object obj, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread after beginInstall returns, so lbMSG can be set directly.
        /// </summary>
        private void backGroundWork_RunWorkComplete(object obj, RunWorkerCompletedEventArgs e)
        {
            string kpName = "开票软件";
            // currentVer was set by the worker, so the display name matches the one used in the
            // tips.
            if (currentVer.ToUpper().StartsWith("V4"))
            {
                kpName = "全票通";
            }
            this.lbMSG.Text = "准备启动" + kpName + "...";
            // On success, the main program is launched and the dialog closes, which ends the
            // update.
            if (kpUpScuess)
            {
                runKPMainProcess();
                this.Close();
            }
            else
            {
                // arr_Ex[2] is searched for Chinese or English file-in-use wording. A match names
                // the target file arr_Ex[1] in the error box; anything else gets a generic retry
                // message. Both paths close the dialog.
                if (arr_Ex.Length == 3 && !string.IsNullOrWhiteSpace(arr_Ex[2])
                    && (arr_Ex[2].Contains("另一进程使用") || arr_Ex[2].Contains("无法访问")
                    || arr_Ex[2].Contains("used") || arr_Ex[2].Contains("another process") || arr_Ex[2].Contains("cannot acess the file")))
                {
                    MessageBox.Show(this,
                                   "文件:" + arr_Ex[1] + "可能被其他程序占用，请关闭其他程序再次尝试升级！", "提示",
                                   MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button3);
                    Log.LogError("异常信息：" + arr_Ex[0] + "：" + arr_Ex[1] + "：" + arr_Ex[2]);
                    this.Close();
                }
                else
                {
                    MessageBox.Show(this,
                                   kpName + "升级出现异常，请再次尝试升级！", "提示",
                                   MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    this.Close();
                }
            }
        }

        #endregion
        #region 注册异常临时方案
        /// <summary>
        /// Skipped for V4. For other versions, sets the Path value of the App Paths key when that
        /// key exists; a missing key is ignored.
        /// </summary>
        private void RepairCurReg(string strCurPath)
        {
            if (currentVer.ToUpper().StartsWith("V4"))
            {
                return;
            }
            RegistryKey aisinoskfpRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\alritec.skfp.exe", true);
            if (aisinoskfpRegistryKey != null)
            {
                aisinoskfpRegistryKey.SetValue("Path", strCurPath);
                aisinoskfpRegistryKey.Close();
            }
        }




        #endregion


        #region 窗口移动

        /// <summary>
        /// Dragging the title label moves the borderless form. The press stores the cursor and form
        /// positions, and each move adds the cursor offset to the stored form position. Pressed at
        /// (500,300) with the form at (100,100), a cursor at (520,310) moves the form to (120,110).
        /// </summary>
        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.isMouseDown = true;
                this.mousePoint = Control.MousePosition;  //鼠标的位置
                this.formPosition = this.Location; //窗体的位置
            }
        }

        private void label1_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the left button ends the drag.
            if (e.Button == MouseButtons.Left)
            {
                this.isMouseDown = false;
            }
        }

        private void label1_MouseMove(object sender, MouseEventArgs e)
        {
            // The form moves only while the left button is held down after pressing on the label.
            if (this.isMouseDown == true)  //当鼠标按键被按下时执行
            {
                int x = 0;
                int y = 0;
                Point mPoint = Control.MousePosition;
                x = mPoint.X - this.mousePoint.X;  //横坐标的移动距离
                y = mPoint.Y - this.mousePoint.Y;  //纵坐标的移动距离

                //设置窗体的位置
                this.Location = new Point(this.formPosition.X + x, this.formPosition.Y + y);
            }
        }
        #endregion

        /// <summary>
        /// Starts the install once the form loads, using a BackgroundWorker created here. DoWork
        /// runs beginInstall off the UI thread, and RunWorkerCompleted comes back on the UI thread.
        /// </summary>
        private void UpdateDlg_Load(object sender, EventArgs e)
        {
            if (this.worker == null)
            {
                this.worker = new BackgroundWorker();
            }

            worker.DoWork += new DoWorkEventHandler(backGroundWork_doWork); //线程池执行体方法  
            worker.ProgressChanged += new ProgressChangedEventHandler(backGroundWork_ProgressChanged);  //缓冲方法  
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backGroundWork_RunWorkComplete); //线程池执行完毕的方法  
            worker.WorkerReportsProgress = true;  //允许调用缓冲方法  
            worker.WorkerSupportsCancellation = true;  //线程池取消设置   
            worker.RunWorkerAsync();  //自动创建线程池
        }

        /// <summary>
        /// Without UI, the form is hidden after it is shown. The worker started in Load still runs
        /// the update.
        /// </summary>
        private void UpdateDlg_Shown(object sender, EventArgs e)
        {
            if (!bShowUI)
            {
                this.Visible = false;
            }
        }
    }
}
