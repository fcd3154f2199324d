using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Alritec.FTaxBase.ClientCerts;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// 客户端证书管理类
    /// </summary>
    public class ClientCert : Form
    {
        /// <summary>
        /// These fields are static and outlive the dialog; a selection or successful checkCertExist
        /// call from an earlier instance still holds here.
        /// </summary>
        private static bool _IsLastCert = false;
        private static string _ClientSH = "";
        private static string _ClientKPJH = "";
        private static string _ClientZDHM = "";
        private static DateTime _ClientQSRQ = DateTime.Now;
        private static DateTime _ClientQSRZ = DateTime.Now;
        private static string _ClientXh = "";
        private string _ServerSH = "",
                _ServerKPJH = "",
                _ServerQSRQ = "",
                _ServerQSRZ = "";
        private List<CertItemInfo> clientCertsList;//客户端证书列表
        public ClientCert()
        {
            this.InitializeComponent();
            this.Focus();
            this.clientCertsList = this.getCertsList("aica");
            DataTable clientDt = this.GetClientCertsTable(this.clientCertsList);
            dgClient.DataSource = clientDt;

            // Selecting row 0 here does not fill the static fields; only a cell click or
            // checkCertExist does.
            dgClient.ClearSelection();
            if ((dgClient.Rows != null) && (dgClient.Rows.Count > 0))
            {
                dgClient.Rows[0].Selected = true;
            }

            this.MaximizeBox = false;
            this.MinimizeBox = false;
            dgClient.RowHeadersVisible = false;
            dgClient.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dgClient.AllowUserToAddRows = false;
            dgClient.ReadOnly = true;
        }

        /// <summary>
        /// 是否选择最后使用的证书
        /// </summary>
        public static bool IsLastCert
        {
            get { return _IsLastCert; }
        }

        /// <summary>
        /// 用户客户端证书的税号
        /// </summary>
        public static string ClientSH
        {
            get { return _ClientSH; }
        }

        /// <summary>
        /// 用户客户端证书的开票机号
        /// </summary>
        public static string ClientKPJH
        {
            get { return _ClientKPJH; }
        }

        /// <summary>
        /// 用户客户端证书的终端号码
        /// </summary>
        public static string ClientZDHM
        {
            get { return _ClientZDHM; }
        }

        /// <summary>
        /// 用户证书的起始日期
        /// </summary>
        public static DateTime ClientQSRQ
        {
            get { return _ClientQSRQ; }
        }

        /// <summary>
        /// 用户证书的终止日期
        /// </summary>
        public static DateTime ClientQSRZ
        {
            get { return _ClientQSRZ; }
        }

        /// <summary>
        /// 用户客户端证书的序列号
        /// </summary>
        public static string ClientXh
        {
            get { return _ClientXh; }
        }

        /// <summary>
        /// 用户服务器端证书的税号
        /// </summary>
        public string ServerSH
        {
            get { return this._ServerSH; }
        }

        /// <summary>
        /// 用户服务器端证书的开票机号
        /// </summary>
        public string ServerKPJH
        {
            get { return this._ServerKPJH; }
        }

        /// <summary>
        /// 用户服务器端证书的起始时间
        /// </summary>
        public string ServerQSRQ
        {
            get { return this._ServerQSRQ; }
        }

        /// <summary>
        /// 用户服务器端证书的终止时间
        /// </summary>
        public string ServerQSRZ
        {
            get { return this._ServerQSRZ; }
        }

        /// <summary>
        /// 检查证书是否已存在
        /// </summary>
        /// <param name="clientSerial">客户端证书序列号</param>
        /// <returns>证书列表条目</returns>
        public CertItemInfo checkCertExist(string clientSerial)
        {
            if (clientCertsList == null || clientCertsList.Count == 0)
                return null;
            foreach (CertItemInfo item in clientCertsList)
            {
                // SID is stored lowercased by getSid, so the caller's serial is lowercased to
                // match; on a match SID is replaced with the caller's spelling.
                if (item.SID.Equals(clientSerial.ToLower()))
                {
                    item.SID = clientSerial;
                    _ClientQSRQ = item.QSRQ;
                    _ClientQSRZ = item.QSRZ;
                    _ClientSH = item.NSRSBH;
                    _ClientKPJH = item.KPJH;
                    _ClientZDHM = item.ZDHM;
                    // The validity dates are copied into UKEYClient as well, so code reading them
                    // there sees the matched certificate.
                    UKEYClient.ClientQSRQ = _ClientQSRQ;
                    UKEYClient.ClientQSRZ = _ClientQSRZ;
                    return item;
                }
            }
            return null;

        }

        /// <summary>
        /// 检查证书是否已存在
        /// </summary>
        /// <param name="xfsh">纳税人税号</param>
        /// <param name="kpjh">开票机号码</param>
        /// <param name="zdhm">终端号码</param>
        /// <returns></returns>
        public CertItemInfo checkCertExist(string xfsh, string kpjh, string zdhm)
        {
            Log.Error("check zdxx：" + xfsh + ":" + kpjh + ":" + zdhm);
            if (clientCertsList == null || clientCertsList.Count == 0)
                return null;
            foreach (CertItemInfo item in clientCertsList)
            {
                // The item's tax number only has to occur inside xfsh; an empty NSRSBH matches any
                // xfsh because IndexOf("") is 0, a certificate without the extension (null) none.
                // Machine and terminal numbers are compared as integers after
                // TaxCardTool.ObjectToInt, not as text.
                if (item.NSRSBH != null && xfsh.IndexOf(item.NSRSBH) >= 0 &&
                    TaxCardTool.ObjectToInt(item.KPJH) == TaxCardTool.ObjectToInt(kpjh) &&
                    TaxCardTool.ObjectToInt(item.ZDHM) == TaxCardTool.ObjectToInt(zdhm))
                {
                    _ClientQSRQ = item.QSRQ;
                    _ClientQSRZ = item.QSRZ;
                    _ClientSH = item.NSRSBH;
                    _ClientKPJH = item.KPJH;
                    _ClientZDHM = item.ZDHM;
                    UKEYClient.ClientQSRQ = _ClientQSRQ;
                    UKEYClient.ClientQSRZ = _ClientQSRZ;
                    Log.Error("check successfully.");
                    return item;
                }
            }
            Log.Error("check zdxx failed.");
            return null;
        }

        /// <summary>
        /// 得到客户端证书列表
        /// </summary>
        /// <param name="clientCertList">证书列表</param>
        /// <returns>DataTable</returns>
        private DataTable GetClientCertsTable(List<CertItemInfo> clientCertList)
        {
            DataTable clientCertListTable = new DataTable();
            clientCertListTable.Columns.Add("证书拥有者", typeof(string));
            clientCertListTable.Columns.Add("税号", typeof(string));
            clientCertListTable.Columns.Add("开票机号", typeof(string));
            clientCertListTable.Columns.Add("终端号码", typeof(string));
            clientCertListTable.Columns.Add("证书颁发者", typeof(string));
            clientCertListTable.Columns.Add("有效期起", typeof(string));
            clientCertListTable.Columns.Add("有效期止", typeof(string));
            clientCertListTable.Columns.Add("序号", typeof(string));

            foreach (CertItemInfo item in clientCertList)
            {
                DataRow nr = clientCertListTable.NewRow();
                if (item.NSRSBH != "" && item.NSRSBH != null)
                {
                    nr["证书拥有者"] = this.getOwner(item.Owner);
                    nr["税号"] = item.NSRSBH;
                    nr["开票机号"] = item.KPJH;
                    nr["终端号码"] = item.ZDHM;
                    nr["证书颁发者"] = item.PFZ;
                    nr["有效期起"] = item.QSRQ;
                    nr["有效期止"] = item.QSRZ;
                    nr["序号"] = item.SID;
                    clientCertListTable.Rows.Add(nr);
                }                
            }
            // The grid always shows at least four rows; blank padding rows hold "" in every
            // column.
            if (clientCertListTable.Rows.Count < 4)
            {
                int rowCount = 4 - clientCertListTable.Rows.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    DataRow nr = clientCertListTable.NewRow();
                    nr["证书拥有者"] = "";
                    nr["税号"] = "";
                    nr["开票机号"] = "";
                    nr["终端号码"] = "";
                    nr["证书颁发者"] = "";
                    nr["有效期起"] = "";
                    nr["有效期止"] = "";
                    nr["序号"] = "";
                    clientCertListTable.Rows.Add(nr);
                }
            }           
            return clientCertListTable;
        }

        /// <summary>
        /// 得到服务器证书列表
        /// </summary>
        /// <param name="clientCertList">证书列表</param>
        /// <returns>DataTable</returns>
        private DataTable GetServerCertsTable(List<CertItemInfo> clientCertList)
        {
            DataTable serverCertListTable = new DataTable();
            serverCertListTable.Columns.Add("证书拥有者", typeof(string));
            serverCertListTable.Columns.Add("证书颁发者", typeof(string));
            serverCertListTable.Columns.Add("有效期起", typeof(string));
            serverCertListTable.Columns.Add("有效期止", typeof(string));

            foreach (CertItemInfo item in clientCertList)
            {
                DataRow nr = serverCertListTable.NewRow();

                nr["证书拥有者"] = this.getOwner(item.Owner);
                nr["证书颁发者"] = item.PFZ;
                nr["有效期起"] = TaxCardTool.ObjectToDateTime(item.QSRQ);
                nr["有效期止"] = TaxCardTool.ObjectToDateTime(item.QSRZ);
                serverCertListTable.Rows.Add(nr);
            }
            if (serverCertListTable.Rows.Count < 4)
            {
                int rowCount = 4 - serverCertListTable.Rows.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    DataRow nr = serverCertListTable.NewRow();
                    nr["证书拥有者"] = "";
                    nr["证书颁发者"] = "";
                    nr["有效期起"] = "";
                    nr["有效期止"] = "";
                    serverCertListTable.Rows.Add(nr);
                }
            }               
            return serverCertListTable;
        }

        /// <summary>
        /// 64字节>32字节
        /// </summary>
        /// <param name="sid">64字节序列号</param>
        /// <returns>32字节序列号</returns>
        private string getSid(string sid)
        {
            string result = "";
            try
            {
                // Swaps each byte pair, then reverses the whole array, so the net effect reverses
                // the order of 2-byte pairs while keeping each pair intact. Example: bytes 1,2,3,4
                // become 2,1,4,3 after the swap and 3,4,1,2 after the reverse.
                byte[] srgb = TaxCardTool.GetBytes(sid);
                byte[] temp = new byte[srgb.Length];
                int i = 0, j = 0;
                while (i < srgb.Length)
                {
                    // With an odd byte count the read of srgb[i + 1] runs past the end; the catch
                    // then returns the input serial itself, lowercased.
                    temp[j] = srgb[i + 1];
                    temp[j + 1] = srgb[i];
                    i = i + 2;
                    j = j + 2;
                }
                //以下是把字节倒序排列
                for (int ti = 0; ti < srgb.Length / 2; ti++)
                {
                    byte tb = temp[ti];
                    temp[ti] = temp[srgb.Length - ti - 1];
                    temp[srgb.Length - ti - 1] = tb;
                }
                result = Encoding.UTF8.GetString(temp);
            }
            catch (Exception)
            {
                result = sid;
            }
            // Lowercased because checkCertExist(string) matches SID against
            // clientSerial.ToLower().
            return result.ToLower();
        }

        /// <summary>
        /// 从证书存储区中获得对应证书列表
        /// </summary>
        /// <param name="name">颁发者</param>
        /// <returns>证书列表</returns>
        public List<CertItemInfo> getCertsList(string name)
        {
            List<CertItemInfo> result = new List<CertItemInfo>();
            X509Store certstore = null;

            if (name.Equals("aica"))
            {
                certstore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // OpenExistingOnly makes Open throw when the store is missing instead of creating
                // it.
                certstore.Open(OpenFlags.OpenExistingOnly);

            }
            else if (name.Equals("swca"))
            {
                certstore = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
                certstore.Open(OpenFlags.OpenExistingOnly);
            }
            else
            {
                // Any issuer name other than "aica" or "swca" yields an empty list without opening
                // a store.
                certstore = null;
                return result;
            }

            // validOnly is false, so expired certificates and ones without a valid chain are
            // listed too.
            X509Certificate2Collection certs = certstore.Certificates.Find(X509FindType.FindByIssuerName, name, false);
            X509Certificate2Enumerator enumerator = certs.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 ceretificate = enumerator.Current;
                CertItemInfo item = new CertItemInfo();
                item.PFZ = "aica";
                item.QSRQ = ceretificate.NotBefore;
                item.QSRZ = ceretificate.NotAfter;
                item.Owner = ceretificate.SubjectName.Name;
                item.SID = this.getSid(ceretificate.SerialNumber);
                
                X509ExtensionCollection cs = ceretificate.Extensions;
                for (int i = 0; i < cs.Count; i++)
                {
                    byte[] bb = cs[i].RawData;
                    AsnEncodedData a = new AsnEncodedData(cs[i].Oid, bb);
                    a.Format(true);
                    string msg = Encoding.GetEncoding("GBK").GetString(a.RawData);
                    // Only extensions whose GBK text holds both "SERVER:" and "CLIENT:" carry the
                    // tax, machine and terminal numbers.
                    int position = msg.IndexOf("SERVER:");
                    int position2 = msg.IndexOf("CLIENT:");
                    // Both markers must sit after index 0, so text that starts with either marker
                    // is skipped.
                    if (position > 0 && position2 > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        // 7 is the length of "SERVER:". Text up to the first '.' is the tax
                        // number, then text up to ')' is the machine number. Example:
                        // "…SERVER:123.0)…CLIENT:5)" gives NSRSBH "123" and KPJH "0".
                        int pos = position + 7;

                        while (pos < msg.Length && msg[pos] != '.')
                        {
                            sb.Append(msg[pos]);
                            pos++;
                        }
                        item.NSRSBH = sb.ToString();
                        sb.Clear();
                        pos++;

                        while (pos < msg.Length && msg[pos] != ')')
                        {
                            sb.Append(msg[pos]);
                            pos++;
                        }
                        item.KPJH = sb.ToString();
                        sb.Clear();
                        // The terminal number runs from after "CLIENT:" to the next ')', giving
                        // ZDHM "5" in the example above. A later matching extension overwrites
                        // values taken from an earlier one.
                        pos = position2 + 7;

                        while (pos < msg.Length && msg[pos] != ')')
                        {
                            sb.Append(msg[pos]);
                            pos++;
                        }
                        item.ZDHM = sb.ToString();
                    }
                }
                // A certificate with no matching extension is still added; GetClientCertsTable
                // leaves out items whose tax number is null or empty.
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// 从证书用户名中得出拥有者
        /// </summary>
        /// <param name="name">用户名</param>
        /// <returns>拥有者</returns>
        public string getOwner(string name)
        {
            if (name == null || name == "")
                return "";
            // The subject name is split on commas, so a comma inside an attribute value also
            // splits it.
            string[] posArray = name.Split(',');
            foreach (string s in posArray)
            {
                if (s.Trim(' ', ' ').StartsWith("CN"))
                {
                    // Returns the text after the first '='. Example: "CN=Foo, O=Bar" gives "Foo".
                    return s.Split('=')[1];
                }
            }
            return "";
        }
        #region 内部控件事件
        private void dgClient_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Negative indexes come from header clicks and are ignored.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                dgClient.Rows[e.RowIndex].Selected = true;
                // A null cell falls back to DateTime.Now for the dates and "" for the text fields.
                _ClientQSRQ = (dgClient.SelectedRows[0].Cells["有效期起"].Value == null) ? DateTime.Now :
                              TaxCardTool.ObjectToDateTime(dgClient.SelectedRows[0].Cells["有效期起"].Value);
                _ClientQSRZ = (dgClient.SelectedRows[0].Cells["有效期止"].Value == null) ? DateTime.Now :
                              TaxCardTool.ObjectToDateTime(dgClient.SelectedRows[0].Cells["有效期止"].Value);
                _ClientSH = (dgClient.SelectedRows[0].Cells["税号"].Value == null) ? "" : dgClient.SelectedRows[0].Cells["税号"].Value.ToString();
                _ClientKPJH = (dgClient.SelectedRows[0].Cells["开票机号"].Value == null) ? "" : dgClient.SelectedRows[0].Cells["开票机号"].Value.ToString();
                _ClientZDHM = (dgClient.SelectedRows[0].Cells["终端号码"].Value == null) ? "" : dgClient.SelectedRows[0].Cells["终端号码"].Value.ToString();
                _ClientXh = (dgClient.SelectedRows[0].Cells["序号"].Value == null) ? "" : dgClient.SelectedRows[0].Cells["序号"].Value.ToString();
            }

        }
        private void dgServer_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }
        #endregion
        #region 按钮事件
        private void btOK_Click(object sender, EventArgs e)
        {
            try
            {
                MsgBoxInfo msgBoxInfo1 = new MsgBoxInfo();
                msgBoxInfo1.MessageBoxButton = System.Windows.Forms.MessageBoxButtons.OK;
                msgBoxInfo1.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;
                // Clicking a blank padding row sets the tax number to "", so this check rejects
                // it. The check reads the static fields, so values left from an earlier selection
                // also pass it.
                if (dgClient.SelectedRows.Count == 0 || _ClientSH == "" ||
                    _ClientKPJH == "" || _ClientZDHM == "")
                {
                    msgBoxInfo1.Text = "请在客户端证书列表中选择您要用的证书";
                    MessageBoxST messageBoxST1 = new MessageBoxST(msgBoxInfo1);
                    messageBoxST1.ShowDialog();
                    return;
                }
                // The "remember" choice and the UKEYClient dates are stored only after the
                // selection passes the check.
                _IsLastCert = this.cb_lastcert.Checked;
                UKEYClient.ClientQSRQ = _ClientQSRQ;
                UKEYClient.ClientQSRZ = _ClientQSRZ;
                // Setting DialogResult closes the form when it was shown with ShowDialog.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            
        }
        #endregion
        #region Windows 窗体设计器生成的代码

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientCert));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpClient = new System.Windows.Forms.TabPage();
            this.dgClient = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btOK = new System.Windows.Forms.Button();
            this.cb_lastcert = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.tpClient.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgClient)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpClient);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(526, 167);
            this.tabControl1.TabIndex = 0;
            // 
            // tpClient
            // 
            this.tpClient.Controls.Add(this.dgClient);
            this.tpClient.Location = new System.Drawing.Point(4, 22);
            this.tpClient.Name = "tpClient";
            this.tpClient.Padding = new System.Windows.Forms.Padding(3);
            this.tpClient.Size = new System.Drawing.Size(518, 141);
            this.tpClient.TabIndex = 0;
            this.tpClient.Text = "开票终端证书";
            this.tpClient.UseVisualStyleBackColor = true;
            // 
            // dgClient
            // 
            this.dgClient.AllowUserToAddRows = false;
            this.dgClient.AllowUserToDeleteRows = false;
            this.dgClient.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgClient.Location = new System.Drawing.Point(3, 3);
            this.dgClient.MultiSelect = false;
            this.dgClient.Name = "dgClient";
            this.dgClient.ReadOnly = true;
            this.dgClient.RowTemplate.Height = 23;
            this.dgClient.Size = new System.Drawing.Size(512, 135);
            this.dgClient.TabIndex = 0;
            this.dgClient.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgClient_CellMouseClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cb_lastcert);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 167);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(526, 28);
            this.panel1.TabIndex = 1;
            // 
            // btOK
            // 
            this.btOK.Location = new System.Drawing.Point(435, 4);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(67, 22);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "确 定";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // cb_lastcert
            // 
            this.cb_lastcert.AutoSize = true;
            this.cb_lastcert.Location = new System.Drawing.Point(289, 10);
            this.cb_lastcert.Name = "cb_lastcert";
            this.cb_lastcert.Size = new System.Drawing.Size(132, 16);
            this.cb_lastcert.TabIndex = 2;
            this.cb_lastcert.Text = "是否记录已选择证书";
            this.cb_lastcert.UseVisualStyleBackColor = true;
            // 
            // ClientCert
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(526, 195);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ClientCert";
            this.Text = "请选择客户端证书";
            this.tabControl1.ResumeLayout(false);
            this.tpClient.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgClient)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        private IContainer components;
        private TabControl tabControl1;
        private TabPage tpClient;
        private DataGridView dgClient;
        private Panel panel1;
        private Button btOK;
        private CheckBox cb_lastcert;

        #endregion
    }// end class
} // end namespace
