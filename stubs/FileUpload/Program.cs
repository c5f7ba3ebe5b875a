// Stand-in for FileUpload.exe, the upload program that Mdb2Sdf starts in blackbox mode and does not
// hold. It only appends the arguments it was given to FileUpload.log in its working folder.
namespace FileUpload
{
    /// <summary>
    /// The program class
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            System.IO.File.AppendAllText("FileUpload.log", string.Join(" ", args) + "\n");
        }
    }
}
