/*
 * Sends numbered request/response transactions to one server endpoint. Each public method reads
 * named values from a string dictionary and builds an XML request with OutputXmLParse. It encodes
 * the request with TaxCardTool.GetBytes and posts it through the shared WEBClient to
 * TaxCardTool.SERVERURL. The reply bytes are decoded to text and parsed with InputXmlParse, and
 * the child elements of its errorinfo and ReturnData parts are flattened into a new dictionary of
 * element name to inner XML. Every method returns null when the post reports a nonzero return code
 * or when any exception escapes the body, so callers must treat null as failure and an empty
 * dictionary as a reply that carried nothing. The methods share only the WEBClient instance, and
 * nothing in this class requires one transaction to be called before another.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alritec.FTaxBase;
using System.Xml;

namespace Alritec.FTaxBase
{
    /// <summary>
    /// Holds no per-transaction state. Every method builds its own request, parser and result
    /// dictionary, so the only thing two calls on the same instance have in common is _webClient.
    /// </summary>
    public class ClientBus
    {
        /// <summary>
        /// Created once per ClientBus and passed to every transaction through Post_KPS. No method
        /// in this class replaces or disposes it, so it lives as long as the ClientBus that owns
        /// it.
        /// </summary>
        private WEBClient _webClient = new WEBClient();

        //基础交易C001
        /// <summary>
        /// 基础交易C001
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C001(Dictionary<string, string> Paras)
        {
            // Paras must hold the keys id, Nsrsbh, Kpjh, Dqbh, Zdh, ClientFlag and ProtocolVer. A
            // missing key throws KeyNotFoundException and a null Paras throws
            // NullReferenceException; both are caught below, and the method then returns null.
            // Both parser references start as null outside the try, so the finally block can close
            // whichever of them was actually created.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            // Declared outside the try so the catch can log the reply text. It stays empty when
            // the failure happens before the reply is decoded, such as a missing Paras key.
            string strMsgRet = "";

            try
            {
                // The initial 0 is always replaced, because Post_KPS takes this as an out argument
                // and must assign it before returning.
                int returncode = 0;
                // One dictionary collects both the error entries and the return data. Any element
                // name that appears twice across the two blocks makes Add throw, and that turns
                // the whole call into a null result.
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                // The request object is seeded with the value stored under id. Every transaction
                // in this class starts this way, so id is required for all of them.
                outxml = new OutputXmLParse(Paras["id"]);

                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                // Each field is created from its Paras value and appended right away. The appends
                // follow a fixed sequence, and the request text is read from outxml only after the
                // last of them.
                outxml.AppendChild(xnq);

                //开票机号
                System.Xml.XmlNode xnkp =
                    outxml.CreateXmlNode("Kpjh", Paras["Kpjh"]);
                outxml.AppendChild(xnkp);

                //地区编号
                System.Xml.XmlNode xndq =
                    outxml.CreateXmlNode("Dqbh", Paras["Dqbh"]);
                outxml.AppendChild(xndq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //协议版本
                System.Xml.XmlNode xnProtocolver =
                    outxml.CreateXmlNode("ProtocolVer", Paras["ProtocolVer"]);
                outxml.AppendChild(xnProtocolver);

                // OutXml is read only after all six fields are appended. A field appended after
                // this point would not be part of the bytes that are posted.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);
                // The request bytes are not read again after the post. Clearing the local drops
                // the reference before the reply is processed.
                byt = null;

                // Any nonzero code from Post_KPS ends the transaction with null before the reply
                // is looked at. The finally block still runs: it closes outxml, and inxml, still
                // null, is skipped by the null-conditional call.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");

                    return null;
                }

                // C001 decodes the reply as UTF-8 directly. Most later transactions go through
                // TaxCardTool.GetString instead, and C036 to C038 also use UTF-8.
                strMsgRet = System.Text.Encoding.UTF8.GetString(byt1);
                byt1 = null;
                // Any exception raised while the reply text is parsed reaches the catch. strMsgRet
                // is already set at that point, so the log shows the text that could not be
                // handled.
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied first, keyed by element name with the inner XML as
                // value. The null and child-count checks let a reply without an error block pass
                // through, adding nothing.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        // Dictionary.Add throws ArgumentException on a repeated name. A reply with
                        // two error elements of the same name therefore yields null rather than a
                        // partial dictionary.
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // Every ReturnData child is copied by name except UploadFlag, which is
                    // expanded into one entry per nested group instead of being stored as a single
                    // block of inner XML.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        if (xn.Name == "UploadFlag")
                        {
                            // An UploadFlag element with no children adds nothing at all, not even
                            // an empty entry.
                            if (xn.FirstChild != null && xn.ChildNodes.Count > 0)
                            {
                                // These hold the key and value being built for the current group.
                                // They are declared once outside the loop and reset for each
                                // group.
                                string strFpxzlT = "";
                                string strUploadFlagT = "";
                                foreach (XmlNode xnf in xn.ChildNodes)
                                {
                                    // Resetting here keeps a group that lacks Fpzl, Year, Month or
                                    // Period from inheriting values built for the previous group.
                                    strFpxzlT = "";
                                    strUploadFlagT = "";
                                    foreach (XmlNode xnz in xnf.ChildNodes)
                                    {
                                        // Only the names Fpzl, Year, Month and Period are read,
                                        // and any other child is ignored. Year, Month and Period
                                        // are appended with the letters Y, M and P in the order
                                        // they appear. For example, a group with Fpzl 7, Year 1,
                                        // Month 2 and Period 3 becomes key 7 with value Y1M2P3. If
                                        // Month came before Year in the reply, the value would be
                                        // M2Y1P3.
                                        switch (xnz.Name)
                                        {
                                            case "Fpzl":
                                                strFpxzlT = xnz.InnerXml;
                                                break;
                                            case "Year":
                                                strUploadFlagT += "Y" + xnz.InnerXml;
                                                break;
                                            case "Month":
                                                strUploadFlagT += "M" + xnz.InnerXml;
                                                break;
                                            case "Period":
                                                strUploadFlagT += "P" + xnz.InnerXml;
                                                break;
                                        }
                                    }
                                    // The Fpzl text becomes the key. A group with no Fpzl is
                                    // stored under the empty string. Two groups with the same
                                    // Fpzl, or a key equal to an error entry name, make Add throw
                                    // and the call return null.
                                    dictRet.Add(strFpxzlT, strUploadFlagT);
                                }
                            }
                        }
                        else
                        {
                            dictRet.Add(xn.Name, xn.InnerXml);
                        }
                    }
                    // This returns the same dictionary as the fall-through path below. The early
                    // return only skips the final statement.
                    return  dictRet;
                }

                // This is reached when ReturnData is missing or has no children. The dictionary
                // then holds only error entries or nothing, and even an empty dictionary counts as
                // a non-null result.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The raw reply is logged before the exception, so a reply that failed parsing or
                // collided on a key can be inspected later. It logs as empty when the failure came
                // before decoding.
                Log.Error("[C001]Error XML:"+strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // This runs on every exit path, including the early null return and the catch.
                // Each call is skipped when its object was never created.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C002
        /// <summary>
        /// 基础交易C002
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C002(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key, or a null
            // Paras, ends in the catch with a null result.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                // The request is seeded from the id value exactly as in C001. Only the field list
                // that follows differs.
                outxml = new OutputXmLParse(Paras["id"]);

                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The bytes are taken after the fourth field is appended. Status goes out between
                // Zdh and ClientFlag.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code yields null without decoding the reply. The finally block
                // still closes outxml.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded through TaxCardTool.GetString rather than UTF-8 directly,
                // so it follows whatever encoding that helper applies.
                strMsgRet = TaxCardTool.GetString(byt1);
                byt1 = null;
                // The full reply text is written through Log.Error on every successful post,
                // before parsing. It therefore appears in the log even when the parse below
                // throws.
                Log.Error("开票信息上传:" + strMsgRet);
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name. A duplicate name throws in Add and
                // makes the method return null.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // All ReturnData children are copied by name with no special cases. An
                    // UploadFlag element here would be stored as its raw inner XML, not expanded
                    // as in C001.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same dictionary as the final statement. A reply with an
                    // empty ReturnData falls through to it.
                    return  dictRet;
                }

                // The result holds only error entries, or nothing, when ReturnData is absent.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text logs as empty if the exception came before decoding, for example
                // from a missing Paras key.
                Log.Error("[C002]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // The parsers are closed on every exit. The null-conditional calls cover the cases
                // where a failure happened before one was created.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C003
        /// <summary>
        /// 基础交易C003
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C003(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf and ClientFlag. Any missing key
            // ends in the catch with a null result.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //数据
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // The DataBuf value is placed in the request exactly as the caller supplied it.
                // This method does not encode, split or check its length.
                outxml.AppendChild(xnDataBuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request bytes include DataBuf between Status and ClientFlag.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null before the reply is decoded or
                // logged.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                // The reply is logged at debug level before parsing, so it is recorded even when
                // InputXmlParse later throws.
                Log.Debug("更新企业信息成功，返回值：" + strMsgRet);
                inxml = new InputXmlParse(strMsgRet);
                // C003 copies only the error block. ReturnData is not read here, so a reply
                // without errors produces an empty, non-null dictionary.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }
                // Whatever the reply carries besides errorinfo is not part of the result.
                return dictRet;
            }
            catch (Exception ex)
            {
                // This logs the reply text, or an empty string if decoding was never reached,
                // followed by the exception.
                Log.Error("[C003]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // This closes both parsers on every exit path, including the early null return.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C004
        /// <summary>
        /// 基础交易C004
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C004(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Fpzl, Status and ClientFlag. A missing key ends in
            // the catch with null.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                outxml = new OutputXmLParse(Paras["id"]);

                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                // Fpzl is appended between Zdh and Status, so the request carries it ahead of the
                // Status field.
                outxml.AppendChild(xnFpzl);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request text is read only after ClientFlag, the last field, has been
                // appended.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null, and nothing from the reply is kept.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString, then parsed. Parse failures
                // land in the catch with the text already stored for logging.
                strMsgRet = TaxCardTool.GetString(byt1);
                inxml = new InputXmlParse(strMsgRet);
                // Error entries come first, so a ReturnData element with the same name as an error
                // element collides in Add and the call returns null.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // Every ReturnData child is copied by name with its inner XML unchanged.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same dictionary that the fall-through path would return.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception so the failing reply can be
                // inspected.
                Log.Error("[C004]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed on every exit path.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C005
        //申领IC卡发票（0003）
        /// <summary>
        /// 基础交易C005
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C005(Dictionary<string, string> Paras)
        {
            // Here the request and reply parsers are locals inside the try, and there is no
            // finally block, so this method itself never calls Close on them. Paras must hold id,
            // Nsrsbh, OldXFSH, Zdh, Status, Year, Month and ClientFlag.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id, as in every transaction in this class.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //旧发行号
                System.Xml.XmlNode xnjfxh =
                    outxml.CreateXmlNode("OldXFSH", Paras["OldXFSH"]);
                // OldXFSH is sent second, right after Nsrsbh and before Zdh.
                outxml.AppendChild(xnjfxh);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //年份
                System.Xml.XmlNode xnYear =
                    outxml.CreateXmlNode("Year", Paras["Year"]);
                // Year and Month are sent as the strings the caller supplied. No range or format
                // check happens here.
                outxml.AppendChild(xnYear);

                //月份
                System.Xml.XmlNode xnMonth =
                    outxml.CreateXmlNode("Month", Paras["Month"]);
                outxml.AppendChild(xnMonth);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are built after ClientFlag, the eighth field.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString before parsing.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by name. A repeated name throws in Add and makes the
                // call return null.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);

                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name. Repeated element names in the reply
                    // collide here, which ends in the catch.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This gives the same result as the fall-through return below.
                    return dictRet;
                }
                return dictRet;
            }
            catch (Exception ex)
            {
                // The stored reply text is logged, or an empty string when the failure came before
                // decoding.
                Log.Error("[C005]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C006
        //IC卡发票信息查询（0004）
        /// <summary>
        /// 基础交易C006
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C006(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, OldXFSH, Zdh, Status, Year, Month, StartIndex, EndIndex
            // and ClientFlag. A missing key ends in the catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // As in C005, the parsers are local to the try and are not closed by this method.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //旧发行号
                System.Xml.XmlNode xnjfxh =
                    outxml.CreateXmlNode("OldXFSH", Paras["OldXFSH"]);
                outxml.AppendChild(xnjfxh);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //年份
                System.Xml.XmlNode xnYear =
                    outxml.CreateXmlNode("Year", Paras["Year"]);
                outxml.AppendChild(xnYear);

                //月份
                System.Xml.XmlNode xnMonth =
                    outxml.CreateXmlNode("Month", Paras["Month"]);
                outxml.AppendChild(xnMonth);

                //起始序号
                System.Xml.XmlNode xnStartIndex =
                    outxml.CreateXmlNode("StartIndex", Paras["StartIndex"]);
                // StartIndex and EndIndex are sent as the caller's strings. This method does not
                // check that they are numeric or that the start does not exceed the end.
                outxml.AppendChild(xnStartIndex);

                //结束序号
                System.Xml.XmlNode xnEndIndex =
                    outxml.CreateXmlNode("EndIndex", Paras["EndIndex"]);
                outxml.AppendChild(xnEndIndex);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request bytes are taken after all ten fields are appended.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);

                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries keep their plain element names. Only the ReturnData entries below
                // get an index suffix.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    
                    // This counter gives every ReturnData child a unique key, so a reply may
                    // repeat an element name without tripping Add. It starts at 0 for each call.
                    int allcount = 0;
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        // The key is the element name followed by its position among all
                        // ReturnData children. For children named A, A and B, the keys are A0, A1
                        // and B2. The counter does not restart per name, so B gets 2 rather than
                        // 0.
                        dictRet.Add(xn.Name + Convert.ToString(allcount), xn.InnerXml);
                        // This advances once per child whatever its name, so the suffixes always
                        // run 0, 1, 2 and so on across the whole block.
                        allcount = allcount + 1;
                    }
                    // Callers look up data entries by name plus zero-based position, not by bare
                    // name.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // This logs the reply text, or an empty string if the failure came before
                // decoding.
                Log.Error("[C006]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C007
        //发票验证、发票领用（0006）
        /// <summary>
        /// 基础交易C007
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C007(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, Fpdm, Fphm, Syh, Sxh, Kprq, ClientFlag and
            // Hdlx. Any missing key ends in the catch with null.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票代码
                System.Xml.XmlNode xnFpdm =
                    outxml.CreateXmlNode("Fpdm", Paras["Fpdm"]);
                // Fpdm and Fphm go out as two separate fields, in that order.
                outxml.AppendChild(xnFpdm);

                //发票号码
                System.Xml.XmlNode xnFphm =
                    outxml.CreateXmlNode("Fphm", Paras["Fphm"]);
                outxml.AppendChild(xnFphm);

                //剩余额
                System.Xml.XmlNode xnSye =
                    outxml.CreateXmlNode("Syh", Paras["Syh"]);
                // The value is read from Paras under Syh and sent as the Syh element. The caller
                // must use that exact key.
                outxml.AppendChild(xnSye);

                //剩余量
                System.Xml.XmlNode xnSyl =
                    outxml.CreateXmlNode("Sxh", Paras["Sxh"]);
                // Sxh follows Syh; both are passed through as the caller's strings.
                outxml.AppendChild(xnSyl);

                //开票日期
                System.Xml.XmlNode xnKprq =
                    outxml.CreateXmlNode("Kprq", Paras["Kprq"]);
                // Kprq is sent as supplied. This method does not parse or reformat it.
                outxml.AppendChild(xnKprq);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //回滚类型
                System.Xml.XmlNode xnHdlx =
                    outxml.CreateXmlNode("Hdlx", Paras["Hdlx"]);
                // Hdlx is the last field, after ClientFlag. Here the client flag is not the final
                // element, unlike most other transactions.
                outxml.AppendChild(xnHdlx);
                // The bytes are taken only after Hdlx is appended, so all eleven fields are sent.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code yields null, and the finally still closes outxml.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name. Duplicates end in the catch.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name without special cases.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same dictionary as the final statement.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged first, then the exception.
                Log.Error("[C007]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed on every exit path.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C008
        //查询最近一次上报时间（0007）
        /// <summary>
        /// 基础交易C008
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C008(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, Fpzl and ClientFlag. As in C005, the
            // parsers are locals in the try and are not closed here.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                // Fpzl comes after Status in this request, unlike C004 where it precedes Status.
                outxml.AppendChild(xnFpzl);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request bytes are built after ClientFlag.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString, then parsed.
                strMsgRet = TaxCardTool.GetString(byt1);

                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied first. A data element sharing an error name would
                // collide later.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same result as the fall-through path.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if the failure came before
                // decoding.
                Log.Error("[C008]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 基础交易C009
        /// 查询可用发票数量（0010）
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C009(Dictionary<string, string> Paras)
        {
            // Here the reply text variable is declared inside the try, so the catch can log only
            // the exception and never the reply. Paras must hold id, Nsrsbh, Zdh, Status, Fpzl,
            // Qkb and ClientFlag.
            try
            {
                int returncode = 0;

                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers here are locals and are not closed by this method.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                outxml.AppendChild(xnFpzl);

                //清卡标志
                System.Xml.XmlNode xnQkb =
                    outxml.CreateXmlNode("Qkb", Paras["Qkb"]);
                // Qkb is appended after Fpzl and before ClientFlag, as the caller supplied it.
                outxml.AppendChild(xnQkb);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after all seven fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");

                    return null;
                }

                // This is declared here rather than before the try, so a failure during parsing is
                // logged without the reply text.
                string strMsgRet = TaxCardTool.GetString(byt1);

                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name. There is no early return, so both
                    // branches reach the single return below.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary is empty when the reply had neither error entries nor return
                // data.
                return dictRet;
            }
            catch (Exception ex)
            {
                // Only the exception is logged. The reply text is out of scope in this catch.
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C010
        //SQLITE上传时间查询
        /// <summary>
        /// 基础交易C010
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C010(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. The parser references sit
            // outside the try so the finally can close them.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id before any field is appended.
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request carries the four common fields only.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null, and the finally still closes outxml.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by name. A repeated name ends in the catch.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same dictionary as the final statement.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C010]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed whether the method returns normally, returns null early
                // or lands in the catch.
                outxml?.Close();
                inxml?.Close();
            }

        }

        //基础交易C011
        //更新服务器时钟
        /// <summary>
        /// 基础交易C011
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C011(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf and ClientFlag. C012 and C013 send
            // the same field list.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //数据
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is passed through unchanged as the caller supplied it.
                outxml.AppendChild(xnDataBuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request bytes are taken after ClientFlag, the last field.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null. The clearing of byt below is then
                // skipped, which does not matter because the local goes out of scope.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }
                // The request bytes are not read again after the post, so the reference is dropped
                // here.
                byt = null;

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                // The raw reply bytes are not needed once decoded, so the reference is cleared
                // before parsing.
                byt1 = null;
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name. There is no early return, so one
                    // return serves both cases.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary may be empty when the reply has neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // This logs the reply text, or an empty string if the failure came before
                // decoding.
                Log.Error("[C011]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed on every exit path.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C012
        /// <summary>
        /// 基础交易C012
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C012(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf and ClientFlag, the same keys C011
            // needs.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id before the fields are appended.
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //数据
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is sent as given. This method does not encode or measure it.
                outxml.AppendChild(xnDataBuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request bytes are taken after all five fields are appended.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }
                // The request bytes are no longer needed once the post has succeeded.
                byt = null;

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                // The reply bytes are dropped once they have been turned into text.
                byt1 = null;
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name. A duplicate ends in the catch with
                // null.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both the data and no-data cases.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, then the exception.
                Log.Error("[C012]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed on every exit path.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C013
        /// <summary>
        /// 基础交易C013
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C013(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf and ClientFlag. A missing key
            // yields null through the catch.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                // The request is seeded from id.
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //数据
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is passed through as supplied.
                outxml.AppendChild(xnDataBuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);
                // The request bytes are taken after ClientFlag.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }
                // The request bytes are dropped after a successful post.
                byt = null;

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                // The reply bytes are dropped once decoded.
                byt1 = null;
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same dictionary as the fall-through path.
                    return  dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string when decoding was not reached.
                Log.Error("[C013]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed on every exit path.
                outxml?.Close();
                inxml?.Close();
            }
        }


        //基础交易C014
        //抄税小票查询（0011）
        /// <summary>
        /// 基础交易C014
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C014(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. The parsers here are locals
            // inside the try with no finally, so they are not closed by this method.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);

                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name. A repeated name throws in Add, and
                    // the catch returns null.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same result as the final statement.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The stored reply text is logged before the exception.
                Log.Error("[C014]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C015
        //抄税IC卡数据（0012）
        /// <summary>
        /// 基础交易C015
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C015(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf and ClientFlag. A missing key
            // yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed by this method.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //数据内容
                System.Xml.XmlNode xnDatabuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf goes between Status and ClientFlag and is sent unchanged.
                outxml.AppendChild(xnDatabuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after all five fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied first. ReturnData names that match an error name
                // collide later.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same dictionary as the fall-through path.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C015]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C016
        //读取发票（0013）
        /// <summary>
        /// 基础交易C016
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C016(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf, MxBuf, MwLen and ClientFlag. The
            // parser references are kept outside the try for the finally block.
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                // The request is seeded from id.
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //数据内容
                System.Xml.XmlNode xnDatabuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                outxml.AppendChild(xnDatabuf);

                //明文内容
                System.Xml.XmlNode xnMxdatabuf =
                    outxml.CreateXmlNode("MxBuf", Paras["MxBuf"]);
                // MxBuf follows DataBuf, and both are passed through as the caller supplied them.
                outxml.AppendChild(xnMxdatabuf);

                //明文长度
                System.Xml.XmlNode xnMwlen =
                    outxml.CreateXmlNode("MwLen", Paras["MwLen"]);
                // MwLen is taken from Paras as given. This method does not derive it from MxBuf,
                // so keeping the two consistent is left to the caller.
                outxml.AppendChild(xnMwlen);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after ClientFlag, the seventh field.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null, and the finally still closes outxml.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same dictionary as the final statement.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C016]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed on every exit path.
                outxml?.Close();
                inxml?.Close();
            }
        }

        //基础交易C017
        //抄税存储区读取发票信息（0017）
        /// <summary>
        /// 基础交易C017
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C017(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. The parsers are locals and
            // are not closed by this method.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("开票信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString, then parsed.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                    // This returns the same result as the fall-through path.
                    return dictRet;
                }

                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if the failure came before
                // decoding.
                Log.Error("[C017]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C018
        //发票缓冲区清空（0018）
        /// <summary>
        /// 基础交易C018
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C018(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key yields null
            // through the catch.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);

                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null. Only the log wording differs from the earlier
                // transactions.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name. One return below serves both
                    // branches.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The result is empty when the reply carried neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C018]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C019
        //进入数据远传模式（0019）
        /// <summary>
        /// 基础交易C019
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C019(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. Any missing key ends in the
            // catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are built from the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by name. A duplicate name returns null.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both the data and no-data cases.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C019]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C020
        //清除上传标志（0020）
        /// <summary>
        /// 基础交易C020
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C020(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. The parsers are locals and
            // are not closed by this method.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);

                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary may be empty but is never null on this path.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C020]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C021
        //读取当前发票代码发票号码（0021）
        /// <summary>
        /// 基础交易C021
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C021(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, Fpzl and ClientFlag. A missing key yields
            // null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                // Fpzl is appended after Status, as in C008.
                outxml.AppendChild(xnFpzl);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after ClientFlag.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C021]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C022
        //获取数据缓存内容（0023）
        /// <summary>
        /// 基础交易C022
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C022(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, Fpzl, DataBuf and ClientFlag. C023 sends
            // the same field list.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                outxml.AppendChild(xnFpzl);

                //数据内容
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf follows Fpzl and is sent unchanged.
                outxml.AppendChild(xnDataBuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after all six fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The result is empty if the reply carried neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C022]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C023
        //获取缓存内容MD5（0024）
        /// <summary>
        /// 基础交易C023
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C023(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, Fpzl, DataBuf and ClientFlag, the same keys
            // C022 needs.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                outxml.AppendChild(xnFpzl);

                //数据内容
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is passed through as supplied. Any digest of it comes from the server
                // reply, not from this method.
                outxml.AppendChild(xnDataBuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are built after ClientFlag.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name, with inner XML unchanged.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C023]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C024
        //清除缓存内容（0025）
        /// <summary>
        /// 基础交易C024
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C024(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary may be empty but is non-null on this path.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C024]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C025
        //获取缓存大小（0026）
        /// <summary>
        /// 基础交易C025
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C025(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, Fpzl, Volume and ClientFlag. Any missing
            // key ends in the catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                outxml.AppendChild(xnFpzl);

                //缓存大小
                System.Xml.XmlNode xnVolume =
                    outxml.CreateXmlNode("Volume", Paras["Volume"]);
                // Volume is sent as the caller's string. This method does not parse or range-check
                // it.
                outxml.AppendChild(xnVolume);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after all six fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C025]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C026
        //获取数据库大小（0027）
        /// <summary>
        /// 基础交易C026
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C026(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The result is empty if the reply had neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C026]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C027
        //查询（汇总）抵扣状态（0028）
        /// <summary>
        /// 基础交易C027
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C027(Dictionary<string, string> Paras)
        {
            // As in C009, the reply text is declared inside the try, so the catch logs only the
            // exception. Paras must hold id, Nsrsbh, Zdh, Status, Fpzl, Fpdm, Fphm and ClientFlag.
            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals and are not closed by this method.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                outxml.AppendChild(xnFpzl);

                //发票代码
                System.Xml.XmlNode xnFpdm =
                    outxml.CreateXmlNode("Fpdm", Paras["Fpdm"]);
                outxml.AppendChild(xnFpdm);

                //发票号码
                System.Xml.XmlNode xnFphm =
                    outxml.CreateXmlNode("Fphm", Paras["Fphm"]);
                // Fpdm and Fphm follow Fpzl, in that order.
                outxml.AppendChild(xnFphm);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after all seven fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // This is scoped to the try, so it is out of reach of the catch below.
                string strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // Only the exception text is logged here.
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C028
        //特殊发票查询（0028）
        /// <summary>
        /// 基础交易C028
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C028(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf and ClientFlag. The parser
            // references are kept outside the try for the finally block.
            string strMsgRet = "";
            OutputXmLParse outxml = null;
            InputXmlParse inxml = null;

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();
                // The request is seeded from id.
                outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //查询发票类型
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is passed through unchanged.
                outxml.AppendChild(xnDataBuf);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after ClientFlag.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null, and the finally still closes
                // outxml.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C028]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
            finally
            {
                // Both parsers are closed on every exit path.
                outxml?.Close();
                inxml?.Close();
            }

        }

        //基础交易C029
        //读取特殊发票 (0029)
        /// <summary>
        /// 基础交易C029
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C029(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag, Fpdm, Fphm, Count, Fpzl and
            // Machine. Any missing key yields null through the catch.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                // ClientFlag comes fourth here, and the invoice fields follow it.
                outxml.AppendChild(xnClientFlag);

                //发票代码
                System.Xml.XmlNode xnFpdm =
                    outxml.CreateXmlNode("Fpdm", Paras["Fpdm"]);
                outxml.AppendChild(xnFpdm);

                //发票号码
                System.Xml.XmlNode xnFphm =
                    outxml.CreateXmlNode("Fphm", Paras["Fphm"]);
                outxml.AppendChild(xnFphm);

                //读取张数
                System.Xml.XmlNode xnCount =
                    outxml.CreateXmlNode("Count", Paras["Count"]);
                // Count is sent as the caller's string. This method does not check that it is a
                // positive number.
                outxml.AppendChild(xnCount);

                //发票种类
                System.Xml.XmlNode xnFpzl =
                    outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                outxml.AppendChild(xnFpzl);

                //底层设备标志
                System.Xml.XmlNode xnMachine =
                    outxml.CreateXmlNode("Machine", Paras["Machine"]);
                // Machine is the last field appended.
                outxml.AppendChild(xnMachine);

                // The request bytes are taken after all nine fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by plain name. If the reply repeats a name
                    // once per record, Add throws and the call returns null.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C029]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C030
        //清除发票缓存（0030）
        /// <summary>
        /// 基础交易C030
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C030(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary is non-null on this path even when empty.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C030]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C031
        //从缓存中读取发票信息（0031）
        /// <summary>
        /// 基础交易C031
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C031(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, DataBuf, DataBufLen and ClientFlag. Any
            // missing key ends in the catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //数据
                System.Xml.XmlNode xnDataBuf =
                    outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                outxml.AppendChild(xnDataBuf);

                // 数据长度
                System.Xml.XmlNode xnDataBufLen =
                    outxml.CreateXmlNode("DataBufLen", Paras["DataBufLen"]);
                // DataBufLen is taken from Paras as given, not computed from DataBuf here. Keeping
                // the two consistent is up to the caller.
                outxml.AppendChild(xnDataBufLen);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request bytes are taken after all six fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C031]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C032
        //关闭UKey接口（0032）
        /// <summary>
        /// 基础交易C032
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C032(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag and Kpjh. A missing key yields
            // null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                    outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                    outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                    outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                    outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //开票机号
                System.Xml.XmlNode xnKpjh =
                    outxml.CreateXmlNode("Kpjh", Paras["Kpjh"]);
                // Kpjh is appended last, after ClientFlag. C001 is the only other transaction here
                // that sends it.
                outxml.AppendChild(xnKpjh);

                // The request bytes are taken after all five fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The result is empty if the reply carried neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C032]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C033
        //读取发票明细信息（0033）
        /// <summary>
        /// 基础交易C033
        /// </summary>
        /// <param name="Paras"></param>
        /// <returns></returns>
        public Dictionary<string, string> C033(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag, Fpzl, Fpdm and Fphm. Any
            // missing key yields null through the catch.
            string strMsgRet =""  ;

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //发票类型
                System.Xml.XmlNode xnFpzl =
                        outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                // Fpzl, Fpdm and Fphm follow ClientFlag in that order. C027 sends them before
                // ClientFlag instead.
                outxml.AppendChild(xnFpzl);

                //发票代码
                System.Xml.XmlNode xnFpdm =
                        outxml.CreateXmlNode("Fpdm", Paras["Fpdm"]);
                outxml.AppendChild(xnFpdm);

                //发票号码
                System.Xml.XmlNode xnFphm =
                        outxml.CreateXmlNode("Fphm", Paras["Fphm"]);
                outxml.AppendChild(xnFphm);

                // The request bytes are taken after all seven fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by plain name. Repeated detail elements with
                    // the same name would collide and return null.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C033]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C035
        public Dictionary<string, string> C035(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. C035 follows the same flow
            // as the simple transactions above.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary is non-null on this path even when empty.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C035]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C036
        public Dictionary<string, string> C036(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // This reply is decoded as UTF-8 directly, like C001, C037 and C038, rather than
                // through TaxCardTool.GetString.
                strMsgRet = System.Text.Encoding.UTF8.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C036]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C037
        public Dictionary<string, string> C037(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag, Year and Month. Any missing key
            // ends in the catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //报表年份
                System.Xml.XmlNode xnYear =
                        outxml.CreateXmlNode("Year", Paras["Year"]);
                // Year and Month follow ClientFlag and are sent as the caller's strings, without
                // validation.
                outxml.AppendChild(xnYear);

                //报表月份
                System.Xml.XmlNode xnMonth =
                        outxml.CreateXmlNode("Month", Paras["Month"]);
                outxml.AppendChild(xnMonth);

                // The request bytes are taken after all six fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded as UTF-8 directly.
                strMsgRet = System.Text.Encoding.UTF8.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The result is empty if the reply carried neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C037]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C038
        //发票打印状态同步（0038）
        public Dictionary<string, string> C038(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag, Year, Month, Fpdm, Fphm, Fpfs,
            // Dzsyh and Kpsxh, the longest field list in this class. Any missing key yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //报表年份
                System.Xml.XmlNode xnYear =
                        outxml.CreateXmlNode("Year", Paras["Year"]);
                outxml.AppendChild(xnYear);

                //报表月份
                System.Xml.XmlNode xnMonth =
                        outxml.CreateXmlNode("Month", Paras["Month"]);
                outxml.AppendChild(xnMonth);

                //发票代码
                System.Xml.XmlNode xnFpdm =
                        outxml.CreateXmlNode("Fpdm", Paras["Fpdm"]);
                outxml.AppendChild(xnFpdm);

                //发票号码
                System.Xml.XmlNode xnFphm =
                        outxml.CreateXmlNode("Fphm", Paras["Fphm"]);
                outxml.AppendChild(xnFphm);

                //发票份数
                System.Xml.XmlNode xnFpfs =
                        outxml.CreateXmlNode("Fpfs", Paras["Fpfs"]);
                // Fpfs is sent as given. This method does not count anything itself.
                outxml.AppendChild(xnFpfs);

                //打印方式
                System.Xml.XmlNode xnDzsyh =
                        outxml.CreateXmlNode("Dzsyh", Paras["Dzsyh"]);
                // The value is read under Dzsyh and sent as the Dzsyh element.
                outxml.AppendChild(xnDzsyh);

                //开票机器标识
                System.Xml.XmlNode xnKpsxh =
                        outxml.CreateXmlNode("Kpsxh", Paras["Kpsxh"]);
                // Kpsxh is the last of the eleven fields appended.
                outxml.AppendChild(xnKpsxh);

                // The request bytes are taken after Kpsxh.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded as UTF-8 directly.
                strMsgRet = System.Text.Encoding.UTF8.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C038]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C039
        //发票IC卡插拔事件上送（0039）
        public Dictionary<string, string> C039(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // Unlike C036 to C038, this reply is decoded with TaxCardTool.GetString again.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary is non-null on this path even when empty.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C039]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C040
        public Dictionary<string, string> C040(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status and ClientFlag. A missing key yields null
            // through the catch.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                // The request carries only the four common fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C040]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C041
        public Dictionary<string, string> C041(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag and DataBuf. C042 sends the same
            // field list.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //数据缓存
                System.Xml.XmlNode xnDataBuf =
                        outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is appended last and sent unchanged.
                outxml.AppendChild(xnDataBuf);

                // The request bytes are taken after all five fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The result is empty if the reply carried neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C041]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C042
        public Dictionary<string, string> C042(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag and DataBuf, the same keys as
            // C041. A missing key yields null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //数据缓存
                System.Xml.XmlNode xnDataBuf =
                        outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is passed through as supplied.
                outxml.AppendChild(xnDataBuf);

                // The request bytes are taken after all five fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C042]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C043
        public Dictionary<string, string> C043(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag, DataBuf and Type. Any missing
            // key ends in the catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //数据缓存
                System.Xml.XmlNode xnDataBuf =
                        outxml.CreateXmlNode("DataBuf", Paras["DataBuf"]);
                // DataBuf is sent as given. Any encoding or decoding of it happens on the other
                // side of the post, not in this method.
                outxml.AppendChild(xnDataBuf);

                //Base64编码处理类标志
                System.Xml.XmlNode xnFlag =
                        outxml.CreateXmlNode("Type", Paras["Type"]);
                // The value is read under Type and sent as the Type element, the last field.
                outxml.AppendChild(xnFlag);

                // The request bytes are taken after all six fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary is non-null on this path even when empty.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C043]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C044
        public Dictionary<string, string> C044(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag and Fjh. A missing key yields
            // null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //发票号
                System.Xml.XmlNode xnFjh =
                        outxml.CreateXmlNode("Fph", Paras["Fjh"]);
                // The element sent is named Fph, while its value is read from Paras under the key
                // Fjh, so callers must supply Fjh.
                outxml.AppendChild(xnFjh);

                // The request bytes are taken after all five fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }
                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C044]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C047
        public Dictionary<string, string> C047(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag and VerFlag. Any missing key
            // ends in the catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //版本标志
                System.Xml.XmlNode xnVerFlag =
                        outxml.CreateXmlNode("VerFlag", Paras["VerFlag"]);
                // VerFlag is appended last, after ClientFlag, and sent as supplied.
                outxml.AppendChild(xnVerFlag);

                // The request bytes are taken after all five fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }
                // The result is empty if the reply carried neither block.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C047]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C048
        public Dictionary<string, string> C048(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag and Fpzl. A missing key yields
            // null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The parsers are locals inside the try and are not closed here.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //发票类型
                System.Xml.XmlNode xnFpzl =
                        outxml.CreateXmlNode("Fpzl", Paras["Fpzl"]);
                // Fpzl is appended last, after ClientFlag.
                outxml.AppendChild(xnFpzl);

                // The request bytes are taken after all five fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code gives null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // A single return serves both branches.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged, or an empty string if decoding was not reached.
                Log.Error("[C048]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }

        //基础交易C049
        public Dictionary<string, string> C049(Dictionary<string, string> Paras)
        {
            // Paras must hold id, Nsrsbh, Zdh, Status, ClientFlag, Fpdm and Fphm. Any missing key
            // ends in the catch with null.
            string strMsgRet = "";

            try
            {
                int returncode = 0;
                Dictionary<string, string> dictRet = new Dictionary<string, string>();

                // The request is seeded from id.
                OutputXmLParse outxml = new OutputXmLParse(Paras["id"]);
                //企业登记号
                System.Xml.XmlNode xnq =
                        outxml.CreateXmlNode("Nsrsbh", Paras["Nsrsbh"]);
                outxml.AppendChild(xnq);

                //终端号
                System.Xml.XmlNode xnzd =
                        outxml.CreateXmlNode("Zdh", Paras["Zdh"]);
                outxml.AppendChild(xnzd);

                //状态
                System.Xml.XmlNode xnStatus =
                        outxml.CreateXmlNode("Status", Paras["Status"]);
                outxml.AppendChild(xnStatus);

                //客户端标志
                System.Xml.XmlNode xnClientFlag =
                        outxml.CreateXmlNode("ClientFlag", Paras["ClientFlag"]);
                outxml.AppendChild(xnClientFlag);

                //发票代码
                System.Xml.XmlNode xnFpdm =
                        outxml.CreateXmlNode("Fpdm", Paras["Fpdm"]);
                outxml.AppendChild(xnFpdm);

                //发票号码
                System.Xml.XmlNode xnFphm =
                        outxml.CreateXmlNode("Fphm", Paras["Fphm"]);
                // Fphm is the last field, following Fpdm after ClientFlag.
                outxml.AppendChild(xnFphm);

                // The request bytes are taken after all six fields.
                byte[] byt = TaxCardTool.GetBytes(outxml.OutXml);

                //调用回获取信息
                byte[] byt1 = _webClient.Post_KPS(TaxCardTool.SERVERURL, byt, out returncode);

                // A nonzero return code ends the call with null.
                if (returncode != 0)
                {
                    
                    Log.Error("信息上传失败");
                    return null;
                }

                // The reply is decoded with TaxCardTool.GetString.
                strMsgRet = TaxCardTool.GetString(byt1);
                InputXmlParse inxml = new InputXmlParse(strMsgRet);
                // Error entries are copied by element name.
                if (inxml.errorinfo != null && inxml.errorinfo.ChildNodes.Count > 0)
                {
                    foreach (XmlNode xn in inxml.errorinfo.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                //返回的信息
                if (inxml.ReturnData != null && inxml.ReturnData.ChildNodes.Count > 0)
                {
                    // ReturnData children are copied by name.
                    foreach (XmlNode xn in inxml.ReturnData.ChildNodes)
                    {
                        dictRet.Add(xn.Name, xn.InnerXml);
                    }
                }

                // The dictionary is non-null on this path even when empty.
                return dictRet;
            }
            catch (Exception ex)
            {
                // The reply text is logged before the exception.
                Log.Error("[C049]Error XML:" + strMsgRet);
                Log.Error(ex.ToString());
                return null;
            }
        }
    }
}
