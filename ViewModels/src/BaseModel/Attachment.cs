/*
 * Holds one file's bytes as a stored record. The file-name constructor or LoadResourceFile reads a
 * whole file into AttachmentData and records its name, extension and length. SaveFile writes those
 * bytes back out under a given path plus an extension. The MD5, CRC and SHA-256 fields are only
 * carried here and are not computed in this class. MD5Code is marked as a unique index key, which
 * ModelKeyUtil.GetCustomKeys picks up.
 */
using System;
using LiteDB;
using System.IO;
using ViewModels.ModelKey;

namespace ViewModels.BaseModel
{
    public class Attachment : BaseStorModel
    {
        public Attachment() { }
        /// <summary>
        /// The base reflection copy assigns the same byte array reference, so both objects share
        /// one data buffer.
        /// </summary>
        public Attachment(Attachment att) : base(att) { }

        public string SourceFileName { get; set; }
        public string ExtensionName { get; set; }
 
        [ModelKey(true, ModelKeyType.LKEY_INDEX)]
        public string MD5Code { get; set; }
        public string CRCChecksum { get; set; }
        public string Hash256Code { get; set; }
        public int DataLength { get; set; }
        public byte[] AttachmentData { get; set; }

        public Attachment(string fileName)
        {
            this.LoadResourceFile(fileName);
        }

        public byte[] LoadResourceFile(string fileName )
        {
            // A missing file returns null before any field changes, so a reused object keeps its
            // earlier data.
            if( !File.Exists(fileName) )
            {
                return null;
            }
            // This is reset first so a failed read leaves DataLength at 0, which SaveFile treats
            // as nothing to write.
            DataLength = 0;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
            this.SourceFileName = fileInfo.Name;
            this.ExtensionName = fileInfo.Extension;
            try
            {
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (System.IO.FileStream pStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    // The length is cast to int, so a file over int.MaxValue bytes gives a
                    // negative size; the allocation then throws, and the catch turns that into a
                    // null return.
                    int iLen = (int)pStream.Length;
                    AttachmentData = new byte[iLen];
                    pStream.Read(AttachmentData, 0, iLen);
                    DataLength = iLen;
                }
            }catch(Exception e)
            {
                // Errors are only logged, and callers see a null return rather than an exception.
                System.Console.WriteLine(e);
                return null;
            }
            return AttachmentData;
        }

        /// <summary>
        /// The extension is added straight onto fileName, so it should hold the leading dot, as
        /// FileInfo.Extension does. It returns the path it wrote, and null when the data is empty
        /// and nothing is written.
        /// </summary>
        public string SaveFile(string fileName, string extName = null)
        {
            string savedFile = fileName;
            // Both the recorded length and the array must be non-empty, so after a failed load
            // (DataLength 0) this returns null.
            if ( DataLength > 0 && AttachmentData != null && AttachmentData.Length > 0)
            {
                // With no extName the extension recorded at load is reused, e.g. "out" + ".png"
                // gives "out.png".
                if (extName == null)
                {
                    savedFile += this.ExtensionName;
                }
                else
                {
                    savedFile += extName;
                }
                try
                {
                    // FileMode.Create overwrites an existing file at that path.
                    using (System.IO.FileStream pStream = new System.IO.FileStream(savedFile, System.IO.FileMode.Create))
                    {
                        pStream.Write(AttachmentData, 0, AttachmentData.Length);
                    }

                }catch(Exception e)
                {
                    throw e;
                }
                return savedFile;
            }
            return null;
        }
    }
}
