using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO.Packaging;
using System.IO;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util;



namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// Wrapper around a System.IO.Packaging package. Every member except the constructor catches
    /// and logs its own exceptions, so failures show up as "", false or a missing entry. Dispose
    /// closes the package and so writes pending changes.
    /// </summary>
    public sealed class ZipFile : IDisposable
    {
        private Package _package;

        public ZipFile(String zipFilename)
        {
            // Package.Open(path) uses OpenOrCreate with read/write access and no sharing. A
            // missing file becomes a new package, and the file stays locked until Dispose.
            _package = Package.Open(zipFilename);
        }

        /// <summary>
        /// The entry name comes from the file name of logfile, but the bytes are read from a temp
        /// copy of it.
        /// </summary>
        public void AddFile(String logfile, String pathInsideZip, Boolean compress)
        {
            try
            {
                // Copy the file to a temp file
                var tmpFile = CreateTempFile("");
                System.IO.File.Copy(logfile, tmpFile);
                try
                {
                    _AddFileToPackage(logfile, tmpFile, pathInsideZip, _package, compress);
                }
                finally
                {
                    System.IO.File.Delete(tmpFile);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "Failed to add file to support package: " + logfile);
            }
        }

        /// <summary>
        /// content is written to a temp file with File.WriteAllText (UTF-8, no BOM) and packed
        /// under the file-name part of contentname.
        /// </summary>
        public void AddContent(String content, String contentname, String pathInsideZip, Boolean compress)
        {
            try
            {
                // Copy the file to a temp file
                var tmpFile = CreateTempFile("");
                System.IO.File.WriteAllText(tmpFile, content);
                try
                {
                    _AddFileToPackage(contentname, tmpFile, pathInsideZip, _package, compress);
                }
                finally
                {
                    System.IO.File.Delete(tmpFile);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception in AddContent: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a path in the temp folder made of a random name, the time of day down to
        /// milliseconds, and the extension. The extension must include its dot, e.g. ".log". The
        /// file is not created. An existing file at that path is deleted, and a failed delete is
        /// ignored.
        /// </summary>
        public static String CreateTempFile(String extension)
        {
            var tmpname = System.IO.Path.GetRandomFileName();
            var filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tmpname + DateTime.Now.ToString("HHmmssfff") + extension);
            try
            {
                System.IO.File.Delete(filename);
            }
            catch (Exception ex)
            {
                DebugUtil.IgnoreException(ex, "ZipUtil.CreateTempFile");
            }
            return filename;
        }

        /// <summary>
        /// Returns the text of the first part whose URI ends with the file name of sourceFilePath;
        /// the argument's directory is ignored. The suffix match is case-sensitive, so "log.txt"
        /// also matches "/a/changelog.txt". Returns "" when nothing matches or on any error.
        /// </summary>
        public String GetContentFromPackage(String sourceFilePath)
        {
            String outputString = ""; // Initialize an empty string to hold the result

            try
            {
                String extension = System.IO.Path.GetExtension(sourceFilePath);
                String filename = System.IO.Path.GetFileName(sourceFilePath);

                // Create a temp file to hold the content
                var tmpFile = CreateTempFile(extension);

                // We iterate through all available parts in the package
                bool fileFound = false;
                foreach (PackagePart part in _package.GetParts())
                {
                    if (part.Uri.OriginalString.EndsWith(filename))
                    {
                        // Opening in FileMode.Open for safe read
                        using (Stream stream = part.GetStream(System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            // Copy content of the stream into the temp file
                            using (FileStream fileStream = System.IO.File.OpenWrite(tmpFile))
                            {
                                stream.CopyTo(fileStream);
                            }
                        }
                        fileFound = true;
                        break;
                    }
                }

                // If the file was found, return its content as a string
                if (fileFound)
                {
                    // ReadAllText honours a BOM and otherwise reads UTF-8.
                    outputString = System.IO.File.ReadAllText(tmpFile);
                    System.IO.File.Delete(tmpFile); // Cleanup the temp file after reading
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetContentFromPackage");
            }

            return outputString; // Return the file's content as a string, or an empty string if not found
        }



        /// <summary>
        /// Like GetContentFromPackage, but the pattern is matched against each part's file name,
        /// case-insensitively. * matches any run of characters and ? matches one character. The
        /// first match in package order wins.
        /// </summary>
        public String GetContentFromPackageWithWildcard(String wildcardPattern)
        {
            String outputString = ""; // Initialize an empty string to hold the result
            try
            {
                String extension = System.IO.Path.GetExtension(wildcardPattern);

                // Create a temp file to hold the content
                var tmpFile = CreateTempFile(extension);

                // We iterate through all available parts in the package
                bool fileFound = false;
                foreach (PackagePart part in _package.GetParts())
                {
                    string fileName = System.IO.Path.GetFileName(part.Uri.OriginalString);
                    if (WildcardMatch(fileName, wildcardPattern))
                    {
                        // Opening in FileMode.Open for safe read
                        using (Stream stream = part.GetStream(System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            // Copy content of the stream into the temp file
                            using (FileStream fileStream = System.IO.File.OpenWrite(tmpFile))
                            {
                                stream.CopyTo(fileStream);
                            }
                        }
                        fileFound = true;
                        break;
                    }
                }

                // If the file was found, return its content as a string
                if (fileFound)
                {
                    outputString = System.IO.File.ReadAllText(tmpFile);
                    System.IO.File.Delete(tmpFile); // Cleanup the temp file after reading
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetContentFromPackageWithWildcard");
            }
            return outputString; // Return the file's content as a string, or an empty string if not found
        }
        /// <summary>
        /// Example: "trace*.txt" becomes ^trace.*\.txt$. Regex.Escape turns * and ? into \* and \?,
        /// and the Replace calls turn those back into wildcards.
        /// </summary>
        private bool WildcardMatch(string input, string pattern)
        {
            var regexPattern = "^" + System.Text.RegularExpressions.Regex.Escape(pattern)
                .Replace("\\*", ".*")
                .Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(input, regexPattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }





        /// <summary>
        /// Get a file from the package and write it to the given path
        /// </summary>
        /// <param name="sourceFilePath">Fullpath to the file in the package</param>
        /// <returns>Success of the operation</returns>
        public bool WriteToFileFromPackage(String sourceFilePath)
        {
            // sourceFilePath is both the lookup key (its file name, suffix-matched as in
            // GetContentFromPackage) and the destination path. Returns false if no part matches or
            // on error.
            try 
            {
                String extension = System.IO.Path.GetExtension(sourceFilePath);
                String filename = System.IO.Path.GetFileName(sourceFilePath);

                // Create a temp file
                var tmpFile = CreateTempFile(extension);
                bool fileFound = false;

                // We iterate trough all available parts
                foreach (PackagePart part in _package.GetParts())
                {
                    if (part.Uri.OriginalString.EndsWith(filename))
                    {
                        // Opening in FileMode.Open for save read
                        using (Stream stream = part.GetStream(System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            // Copy content of stream into tempFile
                            using (FileStream fileStream = System.IO.File.OpenWrite(tmpFile))
                            {
                                stream.CopyTo(fileStream);
                            }
                        }
                        fileFound = true;
                        break;
                    }
                }

                // If we found the file, copy it and delete the temp file after
                // overwrites always
                if (fileFound == true)
                {
                    System.IO.File.Copy(tmpFile, sourceFilePath, true);
                    System.IO.File.Delete(tmpFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "WriteToFileFromPackage");
            } 
            return false; 
        }


        /// <summary>
        /// Writes every part below baseDirectory, e.g. "/a/b.txt" to baseDirectory\a\b.txt, and
        /// overwrites existing files. Any exception stops the loop; files extracted before it
        /// remain. strBuilder, if given, receives one line per part.
        /// </summary>
        public void ExtractAllFiles(String baseDirectory, StringBuilder strBuilder = null)
        {
            try
            {
                foreach (PackagePart part in _package.GetParts())
                {
                    String relativePath = part.Uri.OriginalString.TrimStart('/').Replace("/", "\\");
                    String fullPath = System.IO.Path.Combine(baseDirectory, relativePath);

                    // Create directory if necessary
                    String directory = System.IO.Path.GetDirectoryName(fullPath);
                    if (!System.IO.Directory.Exists(directory))
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }

                    // Extract the file
                    using (Stream partStream = part.GetStream(System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    using (FileStream fileStream = System.IO.File.Create(fullPath))
                    {
                        partStream.CopyTo(fileStream);
                        if (strBuilder != null)
                        {
                            strBuilder.AppendLine($"Extracted {relativePath} to {fullPath}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "ExtractAllFiles");
            }
        }



        static private void _AddFileToPackage(String nameInsideZip, String tmpFile, String pathInsideZip, Package package, Boolean compress)
        {
            using (FileStream packageFileStream = System.IO.File.Open(tmpFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
            {

                // Pepare a URI for the package
                String filenameInsideZip = System.IO.Path.GetFileName(nameInsideZip);
                // '#' would begin a URI fragment, which part URIs may not have. Spaces are
                // replaced as well, e.g. "my log#1.txt" becomes "my_log_1.txt".
                filenameInsideZip = filenameInsideZip.Replace("#", "_");
                filenameInsideZip = filenameInsideZip.Replace(" ", "_");
                // A null path places the entry at the package root.
                pathInsideZip = pathInsideZip ?? "";
                filenameInsideZip = System.IO.Path.Combine(pathInsideZip, filenameInsideZip);
                Uri partUriDocument = new Uri(filenameInsideZip, UriKind.Relative);
                Uri uriDocument = PackUriHelper.CreatePartUri(partUriDocument);

                // Every entry is registered as text/plain, whatever its content. CreatePart throws
                // if a part with this URI already exists, so adding the same name twice fails and
                // is logged by the caller.
                PackagePart packagePartDocument = package.CreatePart(
                    uriDocument,
                    System.Net.Mime.MediaTypeNames.Text.Plain,
                    compress ? CompressionOption.Maximum : CompressionOption.NotCompressed);

                // Copy the stream to the package
                Stream partStream = packagePartDocument.GetStream();
                byte[] buffer = new byte[16 * 1024];
                try
                {



                    int read;
                    // A read or write error here is logged, and the part keeps whatever was copied
                    // so far.
                    while ((read = packageFileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        partStream.Write(buffer, 0, read);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in _AddFileToPackage: " + ex.Message);
                }




            }
        }

        /// <summary>
        /// Checks if a folder exists in the package
        /// </summary>
        /// <param name="folderName">Name of the folder to check</param>
        /// <returns>True if the folder exists, otherwise False</returns>
        public bool ContainsFolder(string folderName)
        {
            try
            {
                foreach (PackagePart part in _package.GetParts())
                {
                    string relativePath = part.Uri.OriginalString.TrimStart('/').Replace("/", "\\");
                    // Case-sensitive match on backslash-separated relative paths. "logs" matches
                    // "/logs/a.txt" but not "/logsold/a.txt". Nested folders are given as "a\\b".
                    if (relativePath.StartsWith(folderName + "\\"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "ContainsFolder");
            }
            return false;
        }

        /// <summary>
        /// Checks if a file exists in the package
        /// </summary>
        /// <param name="fileName">Name of the file to check</param>
        /// <returns>True if the file exists, otherwise False</returns>
        public bool ContainsFile(string fileName)
        {
            try
            {
                foreach (PackagePart part in _package.GetParts())
                {
                    string currentFileName = System.IO.Path.GetFileName(part.Uri.OriginalString);
                    // Only file names are compared, case-insensitively, so a match in any folder
                    // counts.
                    if (string.Equals(currentFileName, fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "ContainsFile");
            }
            return false;
        }

        /// <summary>
        /// Lists each distinct directory that directly holds a part, backslash-separated and
        /// without a leading separator, e.g. "/a/b/c.txt" yields "a\b" but not "a". Root-level
        /// parts add nothing. The order is unspecified.
        /// </summary>
        public List<string> GetAllDirectoryNames()
        {
            var directories = new HashSet<string>();

            try
            {
                foreach (PackagePart part in _package.GetParts())
                {
                    string partPath = part.Uri.OriginalString.TrimStart('/').Replace("/", "\\");
                    string directoryName = System.IO.Path.GetDirectoryName(partPath);

                    if (!string.IsNullOrEmpty(directoryName))
                    {
                        directories.Add(directoryName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetAllDirectories");
            }

            return directories.ToList();
        }



        #region IDisposable Members

        public void Dispose()
        {
            // Nulling the field makes a second Dispose do nothing.
            if (this._package != null)
            {
                this._package.Close();
                this._package = null;
            }
        }

        #endregion
    }





}
