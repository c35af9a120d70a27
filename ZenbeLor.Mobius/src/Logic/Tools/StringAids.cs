using System;
using System.IO;
using System.Text;

namespace ZenbeLor.Mobius.Logic.Tools
{
    /// <summary>
    /// Static class that contains static members that provide some string manipulation functions
    /// </summary>
    public abstract class StringAids
    {
        /// <summary>
        /// retrieves the ID number by splitting the string between Id's word list and returns the last item.
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        /// <example>
        /// input: "Node_12"
        /// returns: "12"
        /// </example>
        public static string GetIDNumber(string Id)
        {
            string[] sSplit;
            string sRv = string.Empty;
            sSplit = Id.Split('_');
            if (sSplit.Length > 0)
            {
                sRv = sSplit[sSplit.Length - 1];
            }
            return sRv;
        }
        /// <summary>
        /// function to build a datafile name
        /// </summary>
        /// <param name="baseDirectory">user part of state directory</param>
        /// <param name="sessionStartTime">current time</param>
        /// <param name="dataFileNameModifier">identifier for a datafile</param>
        /// <param name="dataFileExtension">file extension</param>
        /// <returns>the filename to be used for generating data</returns>
        public static string GenerateDataFileName(string baseDirectory, DateTime sessionStartTime, string dataFileNameModifier, string dataFileExtension)
        {
            string s = string.Empty;
            // append the baseDir if there
            if (!string.IsNullOrEmpty(baseDirectory))
            {
                s = baseDirectory + Path.DirectorySeparatorChar;
            }
            // append the session start timestamp
            if (!string.IsNullOrEmpty(DataTime2Timestamp(sessionStartTime)))
            {
                s += DataTime2Timestamp(sessionStartTime);
            }
            // append the custom text for a dataFileName
            if (!string.IsNullOrEmpty(dataFileNameModifier))
            {
                s += ("_" + dataFileNameModifier);
            }
            // append the type of file
            if (!string.IsNullOrEmpty(dataFileExtension))
            {
                s += ("." + dataFileExtension);
            }

            return s;
        }
        /// <summary>
        /// function to build a filename from its parts
        /// </summary>
        /// <param name="dataFileName">the name of the datafile this datafile is associated with</param>
        /// <param name="workflowName">the workflow this file is to be associated with</param>
        /// <param name="nodeName">the analysis node type (UIElement.)</param>
        /// <param name="nodeIDNumber">the UIElement's ID number</param>
        /// <param name="nodeCustomName">the UIElement's custom name, if it has one</param>
        /// <param name="analysisNumber">the analysis step number from the workflow</param>
        /// <param name="fileType">the type of file we're generating, i.e. results, plot, data.</param>
        /// <param name="filenameCustomAddition">custom contribution to the filename.</param>
        /// <param name="fileExtension">the extension of the file</param>
        /// <returns>string containing the customized filename.</returns>
        public static string GenerateFileName(string dataFileName, string workflowName, string nodeName, string nodeIDNumber, string nodeCustomName, string analysisNumber,
                                              string fileType, string filenameCustomAddition, string fileExtension)
        {
            string sFileName = string.Empty;
            if (!string.IsNullOrEmpty(dataFileName))
            {
                sFileName += (dataFileName);
            }
            if (!string.IsNullOrEmpty(workflowName))
            {
                sFileName += ("+" + workflowName);
            }
            if (!string.IsNullOrEmpty(analysisNumber))
            {
                sFileName += ("+analysis" + analysisNumber);
            }
            else
            {
                sFileName += ("+acquisition");
            }
            // if we have valid node, assemble another part of the name
            if (!string.IsNullOrEmpty(nodeName) && !string.IsNullOrEmpty(nodeIDNumber))
            {
                if (!string.IsNullOrEmpty(nodeCustomName))
                {
                    sFileName += "+" + nodeName + "-" + nodeCustomName;
                }
                else
                {
                    sFileName += "+" + nodeName + nodeIDNumber;
                }
            }
            if (!string.IsNullOrEmpty(filenameCustomAddition))
            {
                sFileName += ("+" + filenameCustomAddition);
            }
            if (!string.IsNullOrEmpty(fileExtension))
            {
                sFileName += ("." + fileExtension);
            }
            return sFileName;
        }

        /// <summary>
        /// function to determine if a filename is valid. Calling function must determine whether empty string
        /// is valid or not.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>true if filename valid.</returns>
        public static bool IsValidFilename(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }
            return filename.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }
        /// <summary>
        /// function to determine if a filename is valid.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>true if filename valid, false if not or if a null object passed instead of a string</returns>
        public static bool IsValidFilenameOrEmptyString(string filename)
        {
            // return false if filename is null, IndexOf crashes for null strings
            if (filename == null)
            {
                return false;
            }
            return filename.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }


        /// <summary>
        /// convert a DateTime class to a string that is Unix Timestamp like.
        /// YYYYMMDD_HHhMMmSSs
        ///
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string DataTime2Timestamp(DateTime dt)
        {
            return string.Format("{0}{1:00}{2:00}_{3:00}h{4:00}m{5:00}s", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute,
                                 dt.Second);
        }

        /// <summary>
        /// removes illegal characters from XML strings
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string CleanXmlString(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0, n = s.Length; i < n; i++)
            {
                char c = s[i];
                if (c == '&')
                {
                    sb.Append("&amp;");
                    continue;
                }
                if (c == '<')
                {
                    sb.Append("&lt;");
                    continue;
                }
                if (c == '>')
                {
                    sb.Append("&gt;");
                    continue;
                }
                if (c == '"')
                {
                    sb.Append("&quot;");
                    continue;
                }
                if (c == '\'')
                {
                    sb.Append("&apos;");
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
