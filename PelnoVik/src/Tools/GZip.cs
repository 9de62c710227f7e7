/*
 * Gzip-compresses and decompresses data, either as whole byte arrays held in memory or streamed
 * from one file to another. File and decompression loops move data in chunks of blockSize bytes.
 */
using System.Linq;

using System.IO;
using System.IO.Compression;

namespace PelnoVik.Tools{
	public class GZip{
		//---------------------------------------------------------------------------------
		protected static int blockSize=2048;
		//---------------------------------------------------------------------------------
		public static byte[] compress(byte[] raw){
			using(MemoryStream memory=new MemoryStream()){
				// leaveOpen true keeps the memory stream usable after the gzip stream is disposed,
				// and that disposal writes the final compressed bytes, so ToArray after the inner
				// block gets the complete output.
				using(GZipStream gzip=new GZipStream(memory,CompressionMode.Compress,true)){
					gzip.Write(raw,0,raw.Length);
				}
				return memory.ToArray();
			}
		}
		//---------------------------------------------------------------------------------
		public static void compressFile(string inputFilename,string outputFilename){
			using(BinaryReader inputFile=new BinaryReader(new FileStream(inputFilename,FileMode.Open,FileAccess.Read)))
			using(FileStream outputFile=new FileStream(outputFilename,FileMode.Create,FileAccess.Write))
			using(GZipStream compressionStream=new GZipStream(outputFile,CompressionMode.Compress,true)){
				for(;;){
					// ReadBytes returns a short array near the end of the file and an empty one
					// once nothing is left, which ends the loop.
					byte[] data=inputFile.ReadBytes(blockSize);
					if(data.Length==0){
						break;
					}
					compressionStream.Write(data,0,data.Length);
				}
				compressionStream.Flush();
				compressionStream.Close();
				outputFile.Close();
				inputFile.Close();
			}
		}
		//---------------------------------------------------------------------------------
		public static byte[] decompress(byte[] gzip){
			using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress)){
				byte[] buffer = new byte[blockSize];
				using (MemoryStream memory=new MemoryStream())
				{
					int count = 0;
					do
					{
						// Read can return fewer bytes than requested, so only count bytes are
						// copied; a count of 0 marks the end of the decompressed data.
						count = stream.Read(buffer, 0, blockSize);
						if (count > 0)
						{
							memory.Write(buffer, 0, count);
						}
					}
					while (count > 0);
					return memory.ToArray();
				}
			}
		}
		//---------------------------------------------------------------------------------
		public static void decompressFile(string inputFilename,string outputFilename){
			GZipStream compressionStream=new GZipStream(new FileStream(inputFilename,FileMode.Open,FileAccess.Read),CompressionMode.Decompress);
			FileStream outputFile=new FileStream(outputFilename,FileMode.Create,FileAccess.Write);
			byte[] data=new byte[blockSize];
			for(;;){
				// Writes exactly size bytes so a short final chunk doesn't copy stale buffer
				// contents.
				int size=compressionStream.Read(data,0,blockSize);
				if(size==0){
					break;
				}
				outputFile.Write(data,0,size);
			}
			outputFile.Close();
			compressionStream.Close();
		}
		//---------------------------------------------------------------------------------
	}
}
