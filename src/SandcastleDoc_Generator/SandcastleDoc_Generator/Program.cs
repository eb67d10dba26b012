/*
 * Generates a Sandcastle Help File Builder project file from a template, or deletes that file,
 * depending on a command given on the command line. Main first parses the dash-prefixed arguments
 * into a dictionary, and SetParameter stores them in static fields, exiting the process when a
 * required one is absent. For the create command, file names in the build output folder are
 * filtered to base names that have both a .dll and a .xml file. Those names become
 * DocumentationSource elements, which are substituted into the template and written as
 * SandcastleDoc.shfbproj in the source project folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;

namespace SandcastleDoc_Generator
{
    class Program
    {
        /// <summary>
        /// Null until SetParameter runs; for the delete command only the command type and source
        /// project path are set, so the other fields stay null.
        /// </summary>
        private static string _sourceProject = null;
        private static string _dllFolderName = null;
        private static string _sandcastleTemplatePath = null;
        private static string _configType = null;
        private static string _dllStartWith = null;
        private static string _commandType = null;
        private static string _shfbprojPath = null;
        static void Main(string[] args)
        {
            // Arguments are rejoined and then split on " -", so a value containing " -" would be
            // cut in two. Example: "-CommandType X -SourceProjectPath C:\src" becomes "
            // -CommandType X -SourceProjectPath C:\src", which splits into an empty entry
            // (dropped) plus "CommandType X" and "SourceProjectPath C:\src".
            var parameter = string.Join(" ", args);
            Console.WriteLine("Parameter : " + parameter);
            var argsDict = PreProcessArgsToDict((" " + parameter).Split(" -").Where(p => p.Length > 0).ToList());
            SetParameter(argsDict);
            // Command values are compared in upper case, so "createshfbproj" also matches; any
            // other command value runs neither branch and the program ends normally.
            if (_commandType.ToUpper() == "CREATESHFBPROJ")
            {
                Console.WriteLine("ScanProjectDLL");
                // Only the file name endings are tested here, so this keeps both assemblies and
                // their XML documentation files for the pairing step.
                var dllsAndXmls = ScanProjectDLL(_sourceProject, _dllFolderName, _dllStartWith, _configType).Where(p => p.ToUpper().EndsWith("DLL") || p.ToUpper().EndsWith("XML")).ToList();
                Console.WriteLine("ScanProjFilterExcludeDllectDLL");
                var dlls = FilterExcludeDll(dllsAndXmls);
                Console.WriteLine("CreateShfbprojDocumentSources");
                var docSourceStr = CreateShfbprojDocumentSources(dlls, _dllFolderName, _configType);
                Console.WriteLine("ReadTemplate");
                var shfbProjTemplate = ReadTemplate(_sandcastleTemplatePath);
                Console.WriteLine("shfbProjContent");
                var shfbprojPath = Path.Combine(_sourceProject, "SandcastleDoc.shfbproj");
                // A false result means the template substitution or the file write threw; the
                // process then exits with -1.
                if (!WriteShfbproj(shfbProjTemplate, docSourceStr, shfbprojPath))
                {
                    Console.WriteLine("WriteShfbproj failed!!");
                    Environment.Exit(-1);
                }
            }

            if (_commandType.ToUpper() == "DELETESHFBPROJ")
            {
                // The path deleted is always SandcastleDoc.shfbproj under the source project,
                // replacing any SHFBPROJPATH value SetParameter stored.
                _shfbprojPath = Path.Combine(_sourceProject, "SandcastleDoc.shfbproj");
                DeleteShfbproj(_shfbprojPath);
            }
        }

        /// <summary>
        /// Turns entries such as "DllStartWith My" into key "DLLSTARTWITH" and value "My". Only the
        /// first space splits key from value, so the value may contain spaces. An entry with no
        /// space makes IndexOf return -1 and Substring throw, and a repeated key makes Add throw.
        /// </summary>
        private static Dictionary<string, string> PreProcessArgsToDict(List<string> args)
        {
            var result = new Dictionary<string, string>();
            for (int i = 0; i < args.Count; i++)
            {
                var para = args[i];
                Console.WriteLine(para);
                var separatorIndex = para.IndexOf(' ');
                var paraKeyStr = para.Substring(0, separatorIndex).ToUpperInvariant().Trim();
                // The length argument works because the key length equals separatorIndex. Example:
                // for "ConfigType Release", separatorIndex 10 and length 18 give Substring(10, 8)
                // = " Release", which trims to "Release".
                var paraValueStr = para.Substring(separatorIndex, para.Length - paraKeyStr.Length).Trim();
                result.Add(paraKeyStr, paraValueStr);
            }
            return result;
        }

        /// <summary>
        /// COMMANDTYPE and SOURCEPROJECTPATH are required for every command. The template, config,
        /// folder and prefix keys are read and required only for CREATESHFBPROJ, and SHFBPROJPATH
        /// only for DELETESHFBPROJ; keys belonging to the other command are ignored.
        /// </summary>
        private static void SetParameter(Dictionary<string, string> argsDict)
        {
            if (argsDict.Keys.Contains("COMMANDTYPE"))
            {
                _commandType = argsDict["COMMANDTYPE"];
            }
            else
            {
                Console.WriteLine("Lose commandType!!");
                Environment.Exit(-1);
            }
            if (argsDict.Keys.Contains("SOURCEPROJECTPATH"))
            {
                _sourceProject = argsDict["SOURCEPROJECTPATH"];
            }
            else
            {
                Console.WriteLine("Lose SourceProjectPath!!");
                Environment.Exit(-1);
            }
            if (argsDict.Keys.Contains("SANDCASTLETEMPLATEPATH") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                _sandcastleTemplatePath = argsDict["SANDCASTLETEMPLATEPATH"];
            }
            else if (!argsDict.Keys.Contains("SANDCASTLETEMPLATEPATH") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                Console.WriteLine("Lose SandcastleTemplatePath!!");
                Environment.Exit(-1);
            }
            if (argsDict.Keys.Contains("CONFIGTYPE") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                _configType = argsDict["CONFIGTYPE"];
            }
            else if (!argsDict.Keys.Contains("CONFIGTYPE") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                Console.WriteLine("Lose ConfigType!!");
                Environment.Exit(-1);
            }
            if (argsDict.Keys.Contains("DLLFOLDERNAME") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                _dllFolderName = argsDict["DLLFOLDERNAME"];
            }
            else if (!argsDict.Keys.Contains("DLLFOLDERNAME") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                Console.WriteLine("Lose DllFolderName!!");
                Environment.Exit(-1);
            }
            if (argsDict.Keys.Contains("DLLSTARTWITH") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                _dllStartWith = argsDict["DLLSTARTWITH"];
            }
            else if (!argsDict.Keys.Contains("DLLSTARTWITH") && _commandType.ToUpper() == "CREATESHFBPROJ")
            {
                Console.WriteLine("Lose DllStartWith!!");
                Environment.Exit(-1);
            }
            if (argsDict.Keys.Contains("SHFBPROJPATH") && _commandType.ToUpper() == "DELETESHFBPROJ")
            {
                _shfbprojPath = argsDict["SHFBPROJPATH"];
            }
            else if (!argsDict.Keys.Contains("SHFBPROJPATH") && _commandType.ToUpper() == "DELETESHFBPROJ")
            {
                Console.WriteLine("Lose ShfbprojPath!!");
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Throws when either the project folder or the named solution file inside it is missing.
        /// </summary>
        private static void BackupProjectSln(string projectPath, string slnName)
        {
            if (!Directory.Exists(projectPath))
            {
                throw new DirectoryNotFoundException("not found project");
            }
            var projFilePath = Path.Combine(projectPath, slnName);
            if (!File.Exists(projFilePath))
            {
                throw new FileNotFoundException("not found project .sln");
            }
            var bkProjFilePath = Path.Combine(projectPath, "BK_" + slnName);
        }

        /// <summary>
        /// Copies the whole Sandcastle folder tree into a Sandcastle_DOC subfolder of the project.
        /// </summary>
        private static void CopySandcastleToProject(string projectPath, string sandcastFolderPath)
        {
            string addDocFolderName = "Sandcastle_DOC";
            var addDocFolderPath = Path.Combine(projectPath, addDocFolderName);
            DirectoryCopy(sandcastFolderPath, addDocFolderPath, true);
        }

        private static string ReadTemplate(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Lists the top-level files of
        /// &lt;project&gt;\&lt;dllFolderName&gt;\bin\&lt;configType&gt; by name only. The prefix is
        /// inserted into a regular expression without escaping, so its regex characters keep their
        /// meaning (a "." matches any character), and matching is case-sensitive.
        /// Directory.EnumerateFiles throws if that folder does not exist.
        /// </summary>
        private static List<string> ScanProjectDLL(string projectPath, string dllFolderName, string dllStartWith, string configType)
        {
            var dllPath = Path.Combine(projectPath, dllFolderName, "bin", configType);
            var files = Directory.EnumerateFiles(dllPath, "*", SearchOption.TopDirectoryOnly);
            var pattern = new Regex(string.Format(@"^({0})", dllStartWith));
            List<string> filesList = new List<string>();
            foreach (var file in files)
            {
                var filesName = Path.GetFileName(file);
                if (pattern.Match(filesName).Success || dllStartWith == string.Empty)
                {
                    filesList.Add(filesName);
                }
            }
            return filesList;
        }

        /// <summary>
        /// Returns base names that have both a .dll and a .xml entry; Intersect also removes
        /// duplicates. Example: A.dll, A.xml and B.dll give ["A"], so B is not documented because
        /// it has no XML file.
        /// </summary>
        private static List<string> FilterExcludeDll(List<string> dlls)
        {
            var dllsList = dlls.Where(p => p.ToUpper().EndsWith("DLL")).Select(p => Path.GetFileNameWithoutExtension(p)).ToList();
            return dlls.Where(p => p.ToUpper().EndsWith("XML")).Select(p => Path.GetFileNameWithoutExtension(p)).ToList().Intersect(dllsList).ToList();
        }

        /// <summary>
        /// Writes two lines per base name, using paths relative to the project folder with
        /// backslash separators. Example: "A", folder "Lib" and config "Release" give
        /// sourceFile="Lib\bin\Release\A.dll" and sourceFile="Lib\bin\Release\A.xml".
        /// </summary>
        private static string CreateShfbprojDocumentSources(List<string> dlls, string folderName, string configType)
        {
            string shfbprojDocumentPath = "<DocumentationSource sourceFile=\"{0}\" />";
            var shfbPath = folderName + "\\bin\\" + configType + "\\{0}.dll";
            var shfbxmlPath = folderName + "\\bin\\" + configType + "\\{0}.xml";
            StringBuilder sb = new StringBuilder();
            foreach (string dll in dlls)
            {
                var combineDllPath = string.Format(shfbPath, dll);
                var combineXmlPath = string.Format(shfbxmlPath, dll);
                var shfbprojitemDll = string.Format(shfbprojDocumentPath, combineDllPath);
                var shfbprojitemXml = string.Format(shfbprojDocumentPath, combineXmlPath);
                sb.AppendLine(shfbprojitemDll);
                sb.AppendLine(shfbprojitemXml);
            }
            return sb.ToString();
        }

        private static bool WriteShfbproj(string originalContent, string replaceContent, string shfbprojPath)
        {
            bool isSuccess = false;
            try
            {
                // Every occurrence of the literal placeholder is replaced; a template without it
                // is written unchanged.
                var outputReplaceContent = originalContent.Replace("{DocumentationSource}", replaceContent);
                // The false argument overwrites any existing file instead of appending to it.
                using (StreamWriter output = new StreamWriter(shfbprojPath, false))
                {
                    output.WriteLine(outputReplaceContent);
                }
                isSuccess = true;
            }
            catch (Exception)
            {
            }
            return isSuccess;
        }
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination
            // created inside the source is not among the folders copied.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwriting is disabled, so a file that already exists at the destination makes
                // CopyTo throw and stops the copy partway.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Recursion passes copySubDirs on, so the whole tree below the source is
                    // copied.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        private static void DeleteShfbproj(string path)
        {
            // File.Delete throws no exception when the file does not exist, but it does throw when
            // the containing directory is missing.
            File.Delete(path);
        }
    }
}
