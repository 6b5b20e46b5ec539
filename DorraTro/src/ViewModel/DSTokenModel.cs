/*
 * Reads the XML file InvoiceTemp.xml from the application folder and works out the document kind
 * from the name of its root element, skipping a leading declaration or stylesheet instruction. It
 * then fills CertList with one CertificateInfo row per non-empty signature block. For HDon
 * documents, bare or wrapped in a TDiep envelope, each signature is checked against the document
 * with SignedXml, and its certificate chain is built with online revocation checks. For the other
 * kinds the code only records who signed. Each certificate is written next to the executable as a
 * .cer file, and in the HDon paths it is read back from that file for the chain build. The
 * constructor runs the loading before it creates the four window commands, and nothing catches
 * exceptions, so a missing or malformed file makes construction throw.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.ObjectModel;

namespace DorraTro.ViewModel
{
    /// <summary>
    /// Binds a window to CertList and SelectedCert and offers four commands that act on the Window
    /// passed as the command parameter.
    /// </summary>
    public class DSTokenModel : BaseViewModel
    {
        /// <summary>
        /// One row per signature. ChuThe holds a fixed role label and NguoiKy a name taken from the
        /// XML or from the certificate subject. ThongTin and TrangThai hold the outcomes of the
        /// signature check and the chain build; they stay null for the kinds that are not verified.
        /// </summary>
        public class CertificateInfo
        {
            public string ChuThe { get; set; }
            public string NguoiKy { get; set; }
            public string ThongTin { get; set; }
            public string TrangThai { get; set; }

        }
        /// <summary>
        /// Each command takes the Window as its parameter and does nothing when it is null; its
        /// CanExecute always returns true.
        /// </summary>
        public ICommand CloseWindowCommand { get; set; }
        public ICommand MaximizeWindowCommand { get; set; }
        public ICommand MinimizeWindowCommand { get; set; }
        public ICommand MouseMoveWindowCommand { get; set; }
        /// <summary>
        /// Same path that DocCertInFile reads, but that method builds its own copy of the path
        /// instead of reading this field.
        /// </summary>
        public string Xml = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
        public ObservableCollection<CertificateInfo> CertList { get; set; } = new ObservableCollection<CertificateInfo>();
        /// <summary>
        /// Common name parsed from the buyer certificate subject. It is an instance field, so when
        /// a subject has no CN= part, the value set earlier on this instance (initially empty) is
        /// used unchanged as the buyer name.
        /// </summary>
        private string valueCN = "";
        public DSTokenModel()
        {
            // Loading runs before the commands are created; if reading or parsing throws, the
            // exception leaves the constructor and no command is assigned.
            DocCertInFile();
            CloseWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) { p.Close(); } });
            // Toggles between two states: a maximized window goes back to Normal, and any other
            // state, including Minimized, becomes Maximized.
            MaximizeWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) { if (p.WindowState != WindowState.Maximized) p.WindowState = WindowState.Maximized; else p.WindowState = WindowState.Normal; } });
            // A minimized window is restored to Normal; a Normal or Maximized window is minimized.
            MinimizeWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) { if (p.WindowState != WindowState.Minimized) p.WindowState = WindowState.Minimized; else p.WindowState = WindowState.Normal; } });
            // DragMove throws InvalidOperationException unless the left mouse button is pressed,
            // so the binding must fire during a left-button press.
            MouseMoveWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) { p.DragMove(); } });
        }
        public CertificateInfo SelectedCert { get; set; }
        /// <summary>
        /// Dispatches on the document kind and appends rows to a fresh CertList. Nothing here
        /// catches exceptions, so a missing node, an unexpected child layout or certificate text
        /// that fails to decode stops the method with the rows added so far.
        /// </summary>
        public void DocCertInFile()
        {
            // A new collection on every call, so rows from an earlier call are dropped; the
            // auto-property setter raises no change notification of its own.
            CertList = new ObservableCollection<CertificateInfo>();
            string xmlFileName = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
            // A missing file throws FileNotFoundException, which reaches the constructor's caller.
            string xmlString = File.ReadAllText(xmlFileName);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlString);
            // Created with no namespaces added; it is passed only to the BBan XPath query below,
            // which uses unprefixed names.
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
            // The document's ChildNodes include the XML declaration (Name "xml") and processing
            // instructions such as xml-stylesheet, so the root element can sit at index 0, 1 or 2.
            string firstNode = xmlDoc.ChildNodes[0].Name;
            // Every path through the cascade below assigns a value, so the empty string never
            // reaches the dispatch.
            string type = "";
            // Example: <?xml ...?><?xml-stylesheet ...?><HDon> gives firstNode "xml", secondNode
            // "xml-stylesheet" and thirdNode "HDon", so type is "HDon". A bare <TDiep> root sets
            // "TDiep" in the outer else.
            if (firstNode.Equals("xml") || firstNode.Equals("xml-stylesheet"))
            {
                string secondNode = xmlDoc.ChildNodes[1].Name;
                if (secondNode.Equals("xml") || secondNode.Equals("xml-stylesheet"))
                {
                    string thirdNode = xmlDoc.ChildNodes[2].Name;
                    if (thirdNode.Equals("HDon"))
                    {
                        type = "HDon";
                    }
                    else if (thirdNode.Equals("TDiep"))
                    {
                        type = "TDiep";
                    }
                    else if (thirdNode.Equals("CTu"))
                    {
                        type = "CTu";
                    }
                    else if (thirdNode.Equals("TKhai"))
                    {
                        type = "TKhai";
                    }
                    else if (thirdNode.Equals("TBao"))
                    {
                        type = "TBao";
                    }
                    else if (thirdNode.Equals("BBan"))
                    {
                        type = "BBan";
                    }
                    else
                    {
                        // Any other name, such as #comment for a comment node, yields KHTro. None
                        // of the branches below handles KHTro, so CertList stays empty.
                        type = "KHTro";
                    }
                }
                else
                {
                    if (secondNode.Equals("HDon"))
                    {
                        type = "HDon";
                    }
                    else if (secondNode.Equals("TDiep"))
                    {
                        type = "TDiep";
                    }
                    else if (secondNode.Equals("CTu"))
                    {
                        type = "CTu";
                    }
                    else if (secondNode.Equals("TKhai"))
                    {
                        type = "TKhai";
                    }
                    else if (secondNode.Equals("TBao"))
                    {
                        type = "TBao";
                    }
                    else if (secondNode.Equals("BBan"))
                    {
                        type = "BBan";
                    }
                    else
                    {
                        type = "KHTro";
                    }
                }
            }
            else
            {
                if (firstNode.Equals("HDon"))
                {
                    type = "HDon";
                }
                else if (firstNode.Equals("TDiep"))
                {
                    type = "TDiep";
                }
                else if (firstNode.Equals("CTu"))
                {
                    type = "CTu";
                }
                else if (firstNode.Equals("TKhai"))
                {
                    type = "TKhai";
                }
                else if (firstNode.Equals("TBao"))
                {
                    type = "TBao";
                }
                else if (firstNode.Equals("BBan"))
                {
                    type = "BBan";
                }
                else
                {
                    type = "KHTro";
                }
            }
            // A TDiep envelope carries the real document inside a DLieu element. That inner
            // document is extracted and then handled with absolute paths from its own root.
            if (type == "TDiep")
            {
                // //DLieu takes the first DLieu element at any depth; if none exists, xmlRoot is
                // null and the next line throws NullReferenceException.
                XmlElement xmlRoot = xmlDoc.SelectSingleNode("//DLieu") as XmlElement;
                // Overwrites InvoiceTemp.xml on disk with the unwrapped content. A later call
                // therefore reads the inner document and dispatches on its root name directly,
                // without the envelope step.
                File.WriteAllText(xmlFileName, xmlRoot.InnerXml);
                // The inner XML must have a single root element for LoadXml to succeed. After the
                // reload, SignedXml below sees only the inner document, so signature references
                // resolve against it and not against the envelope.
                xmlDoc.LoadXml(xmlRoot.InnerXml);
                // Read from the detached DLieu element, which keeps its children after the reload.
                // Its first child must be the inner root, so a leading comment changes the name
                // and no branch below matches.
                string secondNode = xmlRoot.ChildNodes[0].Name;
                if (secondNode.Equals("HDon"))
                {
                    // Absolute paths work because the reloaded document's root is HDon; each
                    // lookup is null when the element is absent.
                    XmlNode ndsCKSNBan = xmlDoc.DocumentElement.SelectSingleNode("/HDon/DSCKS/NBan");
                    XmlNode ndsCKSNMua = xmlDoc.DocumentElement.SelectSingleNode("/HDon/DSCKS/NMua");
                    XmlNode ndsCKSCQT = xmlDoc.DocumentElement.SelectSingleNode("/HDon/DSCKS/CQT");
                    // MCCQT gates the CQT block: that signature is only examined when MCCQT has
                    // text.
                    XmlNode mccqt = xmlDoc.DocumentElement.SelectSingleNode("/HDon/MCCQT");
                    // A seller row is produced only when the NBan block exists and is non-empty.
                    if (ndsCKSNBan != null && !string.IsNullOrEmpty(ndsCKSNBan.InnerText))
                    {
                        // Both paths must exist or InnerText throws NullReferenceException.
                        string mstNBan = xmlDoc.DocumentElement.SelectSingleNode("/HDon/DLHDon/NDHDon/NBan/MST").InnerText;
                        string tenNB = xmlDoc.DocumentElement.SelectSingleNode("/HDon/DLHDon/NDHDon/NBan/Ten").InnerText;
                        // Walks from the Signature element to its third child (KeyInfo in the
                        // XML-DSig element order), then to that child's first child and that
                        // element's second child, and takes its base64 certificate text. The
                        // position-based walk needs exactly that child order, with no comments or
                        // extra nodes in between.
                        string chuThe = ndsCKSNBan.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        // Written beside the executable and reloaded below for the chain build;
                        // every call overwrites the same file name.
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NBan.cer", chuThe);
                        String kqBan = "";
                        String chungThuBan = "";
                        XmlNode drKyBan = ndsCKSNBan.ChildNodes[0];
                        // Built over the whole document so that the Reference URIs inside the
                        // signature resolve against it.
                        SignedXml signedXmlBan = new SignedXml(xmlDoc);
                        // The first child of NBan must be the Signature element; a text or comment
                        // node there makes the cast throw InvalidCastException.
                        signedXmlBan.LoadXml((XmlElement)drKyBan);
                
                        // Same node as chuThe above; its text is decoded directly into a
                        // certificate to obtain the public key.
                        XmlNode nodeBan = drKyBan.ChildNodes[2].ChildNodes[0].ChildNodes[1];
                        string rawKeyBan = nodeBan.InnerText;
                        byte[] keyByteArrayBan = Convert.FromBase64String(rawKeyBan);
                        X509Certificate2 x509CertBan = new X509Certificate2(keyByteArrayBan);
                        // The cast requires the key object to be an RSACryptoServiceProvider, and
                        // another key type throws InvalidCastException. The standalone HDon branch
                        // reads the key with GetRSAPublicKey instead.
                        RSACryptoServiceProvider key1 = (RSACryptoServiceProvider)x509CertBan.PublicKey.Key;
                        // Verifies the digest of each reference and the signature value with the
                        // given key. It says nothing about whether the certificate is trusted; the
                        // chain build below adds that check.
                        bool result2 = signedXmlBan.CheckSignature(key1);
                        // The first message goes into ThongTin when the check passes, the second
                        // when it fails.
                        if (result2)
                        {
                            kqBan = "Chữ ký số hợp lệ";
                        }
                        else
                        {
                            kqBan = "Chữ ký số không hợp lệ";
                        }
                        string certFilePathBan = AppDomain.CurrentDomain.BaseDirectory + "Signature_NBan.cer";
                        // Loaded from the file written above rather than from keyByteArrayBan;
                        // both come from the same certificate text.
                        X509Certificate2 x509CertificateBan = new X509Certificate2(certFilePathBan);

                        X509Chain x509ChainBan = new X509Chain();
                        // Revocation is checked online for every certificate in the chain, so
                        // Build may contact revocation servers and, without network access, report
                        // a revocation-status error.
                        x509ChainBan.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        x509ChainBan.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        // Build returns false when any chain status error remains, such as an
                        // untrusted root, an expired certificate or unknown revocation.
                        bool isChainBuiltBan = x509ChainBan.Build(x509CertificateBan);
                        if (isChainBuiltBan)
                        {
                            chungThuBan = "This certificate is OK.";
                        }
                        else
                        {
                            // Each pass overwrites chungThuBan, so only the last status text is
                            // kept. With two statuses, such as an expiry followed by an unknown
                            // revocation, the row shows only the second.
                            foreach (X509ChainStatus status in x509ChainBan.ChainStatus)
                            {
                                chungThuBan = "Lỗi: " + status.StatusInformation;
                            }
                        }
                        // The row is added only after both checks succeed in running; an exception
                        // in either leaves no row for this signer and ends the method.
                        CertList.Add(new CertificateInfo() { ChuThe = "Người bán", NguoiKy = tenNB, ThongTin = kqBan, TrangThai = chungThuBan });
                    }
                    if (ndsCKSNMua != null && !string.IsNullOrEmpty(ndsCKSNMua.InnerText))
                    {
                        // Same position walk as in the seller block.
                        string chuThe1 = ndsCKSNMua.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NMua.cer", chuThe1);
                        // The first child of the same element holds the subject text. The buyer
                        // name shown in the row comes from its CN= part, not from the document's
                        // buyer fields.
                        String chuThe2 = ndsCKSNMua.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[0].InnerXml;
                        string searchString = "CN=";
                        // Example: with the subject "CN=Signer, O=Org", posCN is 0, substring is
                        // the whole text, commaIndex is 9, and Substring(3, 6) gives "Signer".
                        int posCN = chuThe2.IndexOf(searchString);
                        // When the subject has no CN=, valueCN keeps whatever an earlier block or
                        // call on this instance set.
                        if (posCN >= 0)
                        {
                            string substring = chuThe2.Substring(posCN);
                            // The search starts at CN=, so commas before it do not matter; a
                            // common name that itself contains ", " is cut at that point.
                            int commaIndex = substring.IndexOf(", ");
                            if (commaIndex < 0)
                            {
                                // CN= is the last attribute, so everything after its three
                                // characters is taken.
                                this.valueCN = substring.Substring(3);
                            }
                            else
                            {
                                if (commaIndex == 0)
                                {
                                    this.valueCN = substring.Substring(3);
                                }
                                else
                                {
                                    // The length is commaIndex - 3 because substring begins with
                                    // the three characters CN=.
                                    this.valueCN = substring.Substring(3, commaIndex - 3);
                                }
                            }
                        }
                        // This path must exist or InnerText throws NullReferenceException.
                        string mstNMua = xmlDoc.DocumentElement.SelectSingleNode("/HDon/DLHDon/NDHDon/NMua/MST").InnerText;
                        string tenNM = this.valueCN;
                        String kqMua = "";
                        String chungThuMua = "";
                        XmlNode drKyMua = ndsCKSNMua.ChildNodes[0];
                        SignedXml signedXmlMua = new SignedXml(xmlDoc);
                        signedXmlMua.LoadXml((XmlElement)drKyMua);
                
                        XmlNode nodeMua = drKyMua.ChildNodes[2].ChildNodes[0].ChildNodes[1];
                        string rawKeyMua = nodeMua.InnerText;
                        byte[] keyByteArrayMua = Convert.FromBase64String(rawKeyMua);
                        X509Certificate2 x509CertMua = new X509Certificate2(keyByteArrayMua);
                        RSACryptoServiceProvider key2 = (RSACryptoServiceProvider)x509CertMua.PublicKey.Key;
                        // Same verification as for the seller, this time over the buyer's
                        // Signature element and the key from the buyer's certificate.
                        bool result1 = signedXmlMua.CheckSignature(key2);
                        if (result1)
                        {
                            kqMua = "Chữ ký số hợp lệ";
                        }
                        else
                        {
                            kqMua = "Chữ ký số không hợp lệ";
                        }
                        string certFilePathMua = AppDomain.CurrentDomain.BaseDirectory + "Signature_NMua.cer";
                        X509Certificate2 x509CertificateMua = new X509Certificate2(certFilePathMua);
                        X509Chain x509ChainMua = new X509Chain();
                        x509ChainMua.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        x509ChainMua.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        bool isChainBuiltMua = x509ChainMua.Build(x509CertificateMua);
                        if (isChainBuiltMua)
                        {
                            chungThuMua = "This certificate is OK.";
                        }
                        else
                        {
                            // As for the seller, only the last chain status text survives the
                            // loop.
                            foreach (X509ChainStatus status in x509ChainMua.ChainStatus)
                            {
                                chungThuMua = "Lỗi: " + status.StatusInformation;
                            }
                        }
                        CertList.Add(new CertificateInfo() { ChuThe = "Người mua", NguoiKy = tenNM, ThongTin = kqMua, TrangThai = chungThuMua });
                    }
                    // The CQT signature is examined only when MCCQT has text, and then only when
                    // its own DSCKS block is non-empty.
                    if (mccqt != null && !string.IsNullOrEmpty(mccqt.InnerText))
                    {
                        if (ndsCKSCQT != null && !string.IsNullOrEmpty(ndsCKSCQT.InnerText))
                        {
                            // Same position walk as in the seller block; the certificate is
                            // written to Signature_TCT.cer, which the TBao branches also write.
                            string chuThe_CQT = ndsCKSCQT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;    
                            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_TCT.cer", chuThe_CQT);
                            String kq = "";
                            String chungThuCQT = "";
                            XmlNode drKyCQT = ndsCKSCQT.ChildNodes[0];
                            SignedXml signedXmlCQT = new SignedXml(xmlDoc);
                            signedXmlCQT.LoadXml((XmlElement)drKyCQT);
                
                            XmlNode nodeCQT = drKyCQT.ChildNodes[2].ChildNodes[0].ChildNodes[1];
                            string rawKeyCQT = nodeCQT.InnerText;
                            byte[] keyByteArrayCQT = Convert.FromBase64String(rawKeyCQT);
                            X509Certificate2 x509CertCQT = new X509Certificate2(keyByteArrayCQT);
                            RSACryptoServiceProvider key1 = (RSACryptoServiceProvider)x509CertCQT.PublicKey.Key;
                            bool result2 = signedXmlCQT.CheckSignature(key1);
                            if (result2)
                            {
                                kq = "Chữ ký số hợp lệ";
                            }
                            else
                            {
                                kq = "Chữ ký số không hợp lệ";
                            }
                            string certFilePathCQT = AppDomain.CurrentDomain.BaseDirectory + "Signature_TCT.cer";
                            X509Certificate2 x509CertificateCQT = new X509Certificate2(certFilePathCQT);

                            X509Chain x509ChainCQT = new X509Chain();
                            x509ChainCQT.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                            x509ChainCQT.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                            bool isChainBuiltCQT = x509ChainCQT.Build(x509CertificateCQT);
                            if (isChainBuiltCQT)
                            {
                                chungThuCQT = "This certificate is OK.";
                            }
                            else
                            {
                                foreach (X509ChainStatus status in x509ChainCQT.ChainStatus)
                                {
                                    chungThuCQT = "Lỗi: " + status.StatusInformation;
                                }
                            }
                            // The signer name is a fixed literal and is not read from the
                            // certificate.
                            CertList.Add(new CertificateInfo() { ChuThe = "Cơ quan thuế", NguoiKy = "TỔNG CỤC THUẾ", ThongTin = kq, TrangThai = chungThuCQT });

                        }
                    }
                }
                else if (secondNode.Equals("CTu"))
                {
                    // Neither lookup is null-checked, so both elements must exist, even when
                    // empty, or InnerText throws.
                    XmlNode ndsCKSTChuc = xmlDoc.DocumentElement.SelectSingleNode("/CTu/DSCKS/TChuc");
                    XmlNode ndsCKSNNT = xmlDoc.DocumentElement.SelectSingleNode("/CTu/DSCKS/NNT");
                    if (!string.IsNullOrEmpty(ndsCKSTChuc.InnerText))
                    {
                        string mstTC = xmlDoc.DocumentElement.SelectSingleNode("/CTu/DLCTu/NDCTu/TChuc/MST").InnerText;
                        string tenTC = xmlDoc.DocumentElement.SelectSingleNode("/CTu/DLCTu/NDCTu/TChuc/Ten").InnerText;
                        // For CTu, TKhai and TBao only the certificate file is written. No
                        // signature check or chain build runs, so ThongTin and TrangThai stay
                        // null.
                        string chuThe = ndsCKSTChuc.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_TChuc.cer", chuThe);
                        CertList.Add(new CertificateInfo() { ChuThe = "Tổ chức", NguoiKy = tenTC });
                    }
                    if (!string.IsNullOrEmpty(ndsCKSNNT.InnerText))
                    {
                        string mstNNT = xmlDoc.DocumentElement.SelectSingleNode("/CTu/DLCTu/NDCTu/NNT/MST").InnerText;
                        string tenNNT = xmlDoc.DocumentElement.SelectSingleNode("/CTu/DLCTu/NDCTu/NNT/Ten").InnerText;
                        string chuThe1 = ndsCKSNNT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        // Signature_NNT.cer is shared with the TKhai branches, so the file holds
                        // whichever certificate was written last.
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NNT.cer", chuThe1);
                        CertList.Add(new CertificateInfo() { ChuThe = "Người nộp thuế", NguoiKy = tenNNT });
                    }
                }
                else if (secondNode.Equals("TKhai"))
                {
                    // DSCKS/NNT must exist; a missing element makes InnerText throw before the
                    // emptiness test.
                    XmlNode ndsCKSNNT = xmlDoc.DocumentElement.SelectSingleNode("/TKhai/DSCKS/NNT");
                    if (!string.IsNullOrEmpty(ndsCKSNNT.InnerText))
                    {
                        // Both paths must exist; the row takes its name from TNNT.
                        string tenNNT = xmlDoc.DocumentElement.SelectSingleNode("/TKhai/DLTKhai/TTChung/TNNT").InnerText;
                        string mstNNT = xmlDoc.DocumentElement.SelectSingleNode("/TKhai/DLTKhai/TTChung/MST").InnerText;
                        string chuThe1 = ndsCKSNNT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NNT.cer", chuThe1);
                        CertList.Add(new CertificateInfo() { ChuThe = "Người nộp thuế", NguoiKy = tenNNT });
                    }
                }
                else if (secondNode.Equals("TBao"))
                {
                    XmlNode ndsCKSCQT = xmlDoc.DocumentElement.SelectSingleNode("/TBao/DSCKS/CQT");
                    // The CQT element must exist; its certificate overwrites the same
                    // Signature_TCT.cer used by the HDon blocks.
                    if (!string.IsNullOrEmpty(ndsCKSCQT.InnerText))
                    {
                        string chuThe1 = ndsCKSCQT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_TCT.cer", chuThe1);
                        CertList.Add(new CertificateInfo() { ChuThe = "Cơ quan thuế", NguoiKy = "TỔNG CỤC THUẾ" });
                    }

                }
            }
            else if (type == "HDon")
            {
                // Relative to the HDon root element, matching the absolute /HDon/... paths of the
                // TDiep branch.
                XmlNode ndsCKSNBan = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/NBan");
                XmlNode ndsCKSNMua = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/NMua");
                XmlNode ndsCKSCQT = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/CQT");
                XmlNode mccqt = xmlDoc.DocumentElement.SelectSingleNode("MCCQT");
                // Nothing is added when the seller block is missing or empty.
                if (ndsCKSNBan == null || string.IsNullOrEmpty(ndsCKSNBan.InnerText))
                {
                }
                else
                {
                    string mstNBan = xmlDoc.DocumentElement.SelectSingleNode("DLHDon/NDHDon/NBan/MST").InnerText;
                    string tenNB = xmlDoc.DocumentElement.SelectSingleNode("DLHDon/NDHDon/NBan/Ten").InnerText;
                    string chuThe = ndsCKSNBan.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NBan.cer", chuThe);
                    String kqBan = "";
                    String chungThuBan = "";
                    XmlNode drKyBan = ndsCKSNBan.ChildNodes[0];
                    SignedXml signedXmlBan = new SignedXml(xmlDoc);
                    signedXmlBan.LoadXml((XmlElement)drKyBan);
                
                    XmlNode nodeBan = drKyBan.ChildNodes[2].ChildNodes[0].ChildNodes[1];
                    string rawKeyBan = nodeBan.InnerText;
                    byte[] keyByteArrayBan = Convert.FromBase64String(rawKeyBan);
                    X509Certificate2 x509CertBan = new X509Certificate2(keyByteArrayBan);
                    // GetRSAPublicKey returns null for a certificate without an RSA key, and
                    // CheckSignature then throws on the null key.
                    RSA key1 = x509CertBan.GetRSAPublicKey();
                    bool result2 = signedXmlBan.CheckSignature(key1);
                    if (result2)
                    {
                        kqBan = "Chữ ký số hợp lệ";
                    }
                    else
                    {
                        kqBan = "Chữ ký số không hợp lệ";
                    }
                    string certFilePathBan = AppDomain.CurrentDomain.BaseDirectory + "Signature_NBan.cer";
                    X509Certificate2 x509CertificateBan = new X509Certificate2(certFilePathBan);

                    X509Chain x509ChainBan = new X509Chain();
                    x509ChainBan.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    x509ChainBan.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    // Same chain policy as in the envelope path: online revocation for the entire
                    // chain.
                    bool isChainBuiltBan = x509ChainBan.Build(x509CertificateBan);
                    if (isChainBuiltBan)
                    {
                        chungThuBan = "This certificate is OK.";
                    }
                    else
                    {
                        foreach (X509ChainStatus status in x509ChainBan.ChainStatus)
                        {
                            chungThuBan = "Lỗi: " + status.StatusInformation;
                        }
                    }
                    CertList.Add(new CertificateInfo() { ChuThe = "Người bán", NguoiKy = tenNB, ThongTin = kqBan, TrangThai = chungThuBan });
                }
                // Nothing is added when the buyer block is missing or empty.
                if (ndsCKSNMua == null || string.IsNullOrEmpty(ndsCKSNMua.InnerText))
                {
                }
                else
                {
                    string chuThe1 = ndsCKSNMua.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NMua.cer", chuThe1);
                    String chuThe2 = ndsCKSNMua.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[0].InnerXml;
                    string searchString = "CN=";
                    int posCN = chuThe2.IndexOf(searchString);
                    if (posCN >= 0)
                    {
                        string substring = chuThe2.Substring(posCN);
                        int commaIndex = substring.IndexOf(", ");
                        if (commaIndex < 0)
                        {
                            this.valueCN = substring.Substring(3);
                        }
                        else
                        {
                            if (commaIndex == 0)
                            {
                                this.valueCN = substring.Substring(3);
                            }
                            else
                            {
                                this.valueCN = substring.Substring(3, commaIndex - 3);
                            }
                        }
                    }

                    string mstNMua = xmlDoc.DocumentElement.SelectSingleNode("DLHDon/NDHDon/NMua/MST").InnerText;
                    // Holds the name from the subject parsing just above, or an earlier value when
                    // no CN= was found.
                    string tenNM = this.valueCN;
                    String kqMua = "";
                    String chungThuMua = "";
                    XmlNode drKyMua = ndsCKSNMua.ChildNodes[0];
                    SignedXml signedXmlMua = new SignedXml(xmlDoc);
                    signedXmlMua.LoadXml((XmlElement)drKyMua);
                
                    XmlNode nodeMua = drKyMua.ChildNodes[2].ChildNodes[0].ChildNodes[1];
                    string rawKeyMua = nodeMua.InnerText;
                    byte[] keyByteArrayMua = Convert.FromBase64String(rawKeyMua);
                    X509Certificate2 x509CertMua = new X509Certificate2(keyByteArrayMua);
                    // Same key handling as for the seller; a non-RSA buyer certificate makes
                    // CheckSignature throw.
                    RSA key2 = x509CertMua.GetRSAPublicKey();
                    bool result1 = signedXmlMua.CheckSignature(key2);
                    if (result1)
                    {
                        kqMua = "Chữ ký số hợp lệ";
                    }
                    else
                    {
                        kqMua = "Chữ ký số không hợp lệ";
                    }
                    string certFilePathMua = AppDomain.CurrentDomain.BaseDirectory + "Signature_NMua.cer";
                    X509Certificate2 x509CertificateMua = new X509Certificate2(certFilePathMua);
                    X509Chain x509ChainMua = new X509Chain();
                    x509ChainMua.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    x509ChainMua.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    bool isChainBuiltMua = x509ChainMua.Build(x509CertificateMua);
                    if (isChainBuiltMua)
                    {
                        chungThuMua = "This certificate is OK.";
                    }
                    else
                    {
                        foreach (X509ChainStatus status in x509ChainMua.ChainStatus)
                        {
                            chungThuMua = "Lỗi: " + status.StatusInformation;
                        }
                    }
                    CertList.Add(new CertificateInfo() { ChuThe = "Người mua", NguoiKy = tenNM, ThongTin = kqMua, TrangThai = chungThuMua });
                }
                // Reached only after the seller and buyer blocks, so the rows keep the order NBan,
                // NMua, CQT whenever each is present.
                if (mccqt == null || string.IsNullOrEmpty(mccqt.InnerText))
                {
                }
                else
                {
                    // Nothing is added for CQT when MCCQT or the CQT signature block is missing or
                    // empty.
                    if (ndsCKSCQT == null || string.IsNullOrEmpty(ndsCKSCQT.InnerText))
                    {
                    }
                    else
                    {
                        string chuThe_CQT = ndsCKSCQT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;                    
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_TCT.cer", chuThe_CQT);
                        String kq = "";
                        String chungThuCQT = "";
                        XmlNode drKyCQT = ndsCKSCQT.ChildNodes[0];
                        SignedXml signedXmlCQT = new SignedXml(xmlDoc);
                        signedXmlCQT.LoadXml((XmlElement)drKyCQT);
                    
                        XmlNode nodeCQT = drKyCQT.ChildNodes[2].ChildNodes[0].ChildNodes[1];
                        string rawKeyCQT = nodeCQT.InnerText;
                        byte[] keyByteArrayCQT = Convert.FromBase64String(rawKeyCQT);
                        X509Certificate2 x509CertCQT = new X509Certificate2(keyByteArrayCQT);
                        RSA key1 = x509CertCQT.GetRSAPublicKey();
                        bool result2 = signedXmlCQT.CheckSignature(key1);
                        if (result2)
                        {
                            kq = "Chữ ký số hợp lệ";
                        }
                        else
                        {
                            kq = "Chữ ký số không hợp lệ";
                        }
                        string certFilePathCQT = AppDomain.CurrentDomain.BaseDirectory + "Signature_TCT.cer";
                        X509Certificate2 x509CertificateCQT = new X509Certificate2(certFilePathCQT);

                        X509Chain x509ChainCQT = new X509Chain();
                        x509ChainCQT.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        x509ChainCQT.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        bool isChainBuiltCQT = x509ChainCQT.Build(x509CertificateCQT);
                        if (isChainBuiltCQT)
                        {
                            chungThuCQT = "This certificate is OK.";
                        }
                        else
                        {
                            foreach (X509ChainStatus status in x509ChainCQT.ChainStatus)
                            {
                                chungThuCQT = "Lỗi: " + status.StatusInformation;
                            }
                        }
                        // The CQT row carries both verification results, like the seller and buyer
                        // rows.
                        CertList.Add(new CertificateInfo() { ChuThe = "Cơ quan thuế", NguoiKy = "TỔNG CỤC THUẾ", ThongTin = kq, TrangThai = chungThuCQT });
                    }
                }
            }
            else if (type == "TKhai")
            {
                // Not null-checked: the element must exist, even when empty.
                XmlNode ndsCKSNNT = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/NNT");
                if (!string.IsNullOrEmpty(ndsCKSNNT.InnerText))
                {
               
                    // Both paths must exist; only the name is shown.
                    string tenNNT = xmlDoc.DocumentElement.SelectSingleNode("DLTKhai/TTChung/TNNT").InnerText;
                    string mstNNT = xmlDoc.DocumentElement.SelectSingleNode("DLTKhai/TTChung/MST").InnerText;
                    string chuThe1 = ndsCKSNNT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NNT.cer", chuThe1);
                    CertList.Add(new CertificateInfo() { ChuThe = "Người nộp thuế", NguoiKy = tenNNT });
                }
            }
            else if (type == "TBao")
            {
                // The element must exist; the row gets a fixed signer name and no verification
                // fields.
                XmlNode ndsCKSCQT = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/CQT");
                if (!string.IsNullOrEmpty(ndsCKSCQT.InnerText))
                {
       
                    string chuThe1 = ndsCKSCQT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_TCT.cer", chuThe1);
                    CertList.Add(new CertificateInfo() { ChuThe = "Cơ quan thuế", NguoiKy = "TỔNG CỤC THUẾ" });
                }

            }
            else if (type == "CTu")
            {
                // Both elements must exist, as in the envelope's CTu branch.
                XmlNode ndsCKSTChuc = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/TChuc");
                XmlNode ndsCKSNNT = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/NNT");
                if (!string.IsNullOrEmpty(ndsCKSTChuc.InnerText))
                {
                    string mstTC = xmlDoc.DocumentElement.SelectSingleNode("DLCTu/NDCTu/TChuc/MST").InnerText;
                    string tenTC = xmlDoc.DocumentElement.SelectSingleNode("DLCTu/NDCTu/TChuc/Ten").InnerText;
                    string chuThe = ndsCKSTChuc.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_TChuc.cer", chuThe);
                    CertList.Add(new CertificateInfo() { ChuThe = "Tổ chức", NguoiKy = tenTC });
                }
                if (!string.IsNullOrEmpty(ndsCKSNNT.InnerText))
                {
                    string mstNNT = xmlDoc.DocumentElement.SelectSingleNode("DLCTu/NDCTu/NNT/MST").InnerText;
                    string tenNNT = xmlDoc.DocumentElement.SelectSingleNode("DLCTu/NDCTu/NNT/Ten").InnerText;
                    string chuThe1 = ndsCKSNNT.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NNT.cer", chuThe1);
                    CertList.Add(new CertificateInfo() { ChuThe = "Người nộp thuế", NguoiKy =tenNNT });
                }
            }
            else if (type == "BBan")
            {
                // The // steps search at any depth from the document node. Signatures are listed
                // only when this text equals the literal below; any other value leaves CertList
                // empty.
                String mstTCGP = xmlDoc.SelectSingleNode("//BBan//DLBBan//TTChung//MSTTCGP", namespaceManager).InnerText;
                if (mstTCGP == "0314185087")
                {
                    XmlNode ndsCKSNBan = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/NBan");
                    XmlNode ndsCKSNMua = xmlDoc.DocumentElement.SelectSingleNode("DSCKS/NMua");
                    // The node must exist; a missing element makes InnerText throw before the
                    // comparison.
                    if (ndsCKSNBan.InnerText == "" || ndsCKSNBan.InnerText == null)
                    {
                        // Không hiển thị chữ ký;
                    }
                    else
                    {
                        // The seller row records only the name; no cryptographic check runs for
                        // this kind.
                        string mstNBan = xmlDoc.DocumentElement.SelectSingleNode("DLBBan/NBan/MST").InnerText;
                        string tenNB = xmlDoc.DocumentElement.SelectSingleNode("DLBBan/NBan/Ten").InnerText;
                        string chuThe = ndsCKSNBan.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NBan.cer", chuThe);
                        CertList.Add(new CertificateInfo() { ChuThe = "Người bán", NguoiKy = tenNB });
                    }
                    if (ndsCKSNMua.InnerText == "" || ndsCKSNMua.InnerText == null)
                    {
                        // Không hiển thị chữ ký;
                    }
                    else
                    {
                        string chuThe1 = ndsCKSNMua.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[1].InnerXml;
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Signature_NMua.cer", chuThe1);
                        // Same CN= extraction as in the HDon buyer blocks, and it writes the same
                        // instance field.
                        String chuThe2 = ndsCKSNMua.ChildNodes[0].ChildNodes[2].ChildNodes[0].ChildNodes[0].InnerXml;
                        string searchString = "CN=";
                        int posCN = chuThe2.IndexOf(searchString);
                        if (posCN >= 0)
                        {
                            string substring = chuThe2.Substring(posCN);
                            int commaIndex = substring.IndexOf(", ");

                            if (commaIndex < 0)
                            {
                                this.valueCN = substring.Substring(3);
                            }
                            else
                            {
                                if (commaIndex == 0)
                                {
                                    this.valueCN = substring.Substring(3);
                                }
                                else
                                {
                                    this.valueCN = substring.Substring(3, commaIndex - 3);
                                }
                            }
                        }

                        // This path must exist or InnerText throws.
                        string mstNMua = xmlDoc.DocumentElement.SelectSingleNode("DLBBan/NMua/MST").InnerText;
                        string tenNM = this.valueCN;
                        CertList.Add(new CertificateInfo() { ChuThe = "Người mua", NguoiKy = tenNM });
                    }
                }
            }

        }

        /// <summary>
        /// Checks the first xmldsig Signature element in the given text using the key embedded in
        /// that signature. It returns false when no signature is found, when the check fails or
        /// when any step throws, and it writes a console message in the first and last cases.
        /// </summary>
        public bool VerifySignature2(string xmlString)
        {
            try
            {
                // Tải nội dung tệp XML từ chuỗi
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlString);
                

                // Lấy phần tử chứa chữ ký
                XmlNodeList signatureNodes = xmlDoc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#");
                if (signatureNodes.Count == 0)
                {
                    Console.WriteLine("Không tìm thấy chữ ký trong XML.");
                    return false;
                }

                // Tạo đối tượng SignedXml và lấy thông tin chữ ký
                SignedXml signedXml = new SignedXml(xmlDoc);
                // The first match must be an element, which GetElementsByTagName guarantees;
                // loading fails inside the try if the signature's structure is invalid.
                signedXml.LoadXml((XmlElement)signatureNodes[0]);

                // Xác minh chữ ký
                if (!signedXml.CheckSignature())
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Parse errors, signature-structure errors and cryptographic errors all end here
                // and yield false.
                Console.WriteLine("Lỗi xác minh chữ ký: " + ex.Message);
                return false;
            }
        }

    }
}
