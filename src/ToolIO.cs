/*
 * Builds paths in a per-user local application data folder, creating it if needed, and writes text
 * as UTF-8 with a byte-order mark.
 */
using System; using System.IO; using System.Text;
namespace GalleRa.Tools { static class ToolIO {
 internal static string LocalFile(string name){string d=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"GalleRa","TeacherTools");Directory.CreateDirectory(d);return Path.Combine(d,name);}
 internal static void WriteUtf8(string path,string text){File.WriteAllText(path,text,new UTF8Encoding(true));}
}}
