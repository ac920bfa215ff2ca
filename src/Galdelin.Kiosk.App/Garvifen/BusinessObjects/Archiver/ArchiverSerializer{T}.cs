/*
 * Packs an object into a single-entry zip archive and unpacks it again. ArchiveObject writes the
 * object with DataContractSerializer into memory, compresses those bytes at level 9 into an entry
 * named "main" and returns the archive bytes. ExtractObject opens the first entry, copies it into
 * memory in 2048-byte chunks and deserializes it as T. Both sides must use the same T.
 */
namespace Garvifen.BusinessObjects.Archiver
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using ICSharpCode.SharpZipLib.Zip;

    public class ArchiverSerializer<T>
    {
        public byte[] ArchiveObject(T data)
        {
            // Null input throws ArgumentNullException and produces no archive.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var ds = new DataContractSerializer(typeof(T));
            using (var br = new MemoryStream())
            {
                using (var zipStream = new MemoryStream())
                {
                    ds.WriteObject(br, data);
                    using (var s = new ZipOutputStream(zipStream))
                    {
                        s.SetLevel(9);
                        var entry = new ZipEntry("main");
                        s.PutNextEntry(entry);
                        // GetBuffer can be longer than the data written, so only br.Length bytes
                        // are compressed.
                        s.Write(br.GetBuffer(), 0, (int)br.Length);
                        // Finish completes the archive, including its central directory, before
                        // the buffer is copied below. Copying earlier would give an incomplete
                        // zip.
                        s.Finish();

                        // The stream wraps only the first zipStream.Length bytes of the internal
                        // buffer of zipStream, so the returned array holds just the archive data.
                        using (var ms = new MemoryStream(zipStream.GetBuffer(), 0, (int)zipStream.Length))
                        {
                            ms.Position = 0;
                            return ms.ToArray();
                        }
                    }
                }
            }
        }

        public T ExtractObject(byte[] zipData)
        {
            if (zipData == null)
            {
                throw new ArgumentNullException("zipData");
            }

            var ds = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                using (var zipArray = new MemoryStream(zipData))
                {
                    using (var zipStream = new ZipInputStream(zipArray))
                    {
                        // Only the first entry is read, and any further entries are ignored.
                        zipStream.GetNextEntry();

                        var bArray = new byte[2048];
                        while (true)
                        {
                            var bufflen = zipStream.Read(bArray, 0, bArray.Length);
                            // Read returns 0 at the end of the entry, which ends the copy loop.
                            if (bufflen <= 0)
                            {
                                break;
                            }

                            ms.Write(bArray, 0, bufflen);
                        }

                        // Rewinds the collected bytes so ReadObject starts at the first byte.
                        ms.Position = 0;
                        return (T)ds.ReadObject(ms);
                    }
                }
            }
        }
    }
}
