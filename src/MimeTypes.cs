/*
 * Maps between file extensions and a fixed list of MIME type strings, and keeps no state between
 * calls. Each public method rebuilds the list through PopulateMimeTypes, so every caller gets a
 * fresh list it can change without affecting later calls. SuggestType compares an extension with
 * the part after the last '/' of each entry and falls back to a generic binary type.
 * ExtensionFromMimeType goes the other way by returning that part with a leading dot.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ResourceCore
{
    /// <summary>
    /// Mime types and associated extension handling
    /// </summary>
    public class MimeTypes
    {
        /// <summary>
        /// Provide the list of mime types
        /// </summary>
        public static List<string> GetMimeTypes()
        {
            List<string> MimeTypes;
            PopulateMimeTypes(out MimeTypes);
            return MimeTypes;
        }

        /// <summary>
        /// Check the MimeTypes and provide the Right mime type for the extension type
        /// </summary>
        public static string SuggestType(string extension)
        {
            // Path.GetExtension keeps only the text after the last dot, so "Song.MP3" and ".mp3"
            // both give "mp3". A bare "mp3" with no dot gives an empty string and matches nothing,
            // and a null extension throws at ToLower.
            string ext = Path.GetExtension(extension.ToLower()).TrimStart('.');
            List<string> mimeTypes;
            PopulateMimeTypes(out mimeTypes);
            // The first match in list order wins. For example, "wav" returns "snd/wav" rather than
            // "audio/wav", because the snd entries are added first.
            foreach (string mimeType in mimeTypes)
            {
                string[] values = mimeType.Split('/');
                if(values.Length>1)
                {
                    string testString = values[values.Length - 1].ToLower();
                    if (ext.Equals(testString))
                    {
                        return mimeType;
                    }
                }
            }

            // This is returned when no subtype equals the extension, including when the extension
            // is empty.
            return "application/octet-stream";
        }

        /// <summary>
        /// Check the MimeTypes List, to provide the extension associated with the MimeType
        /// </summary>
        public static string ExtensionFromMimeType(string mimeType)
        {
            // "audio/mp3" becomes ".mp3". With several slashes the last segment is used, and a
            // string with no '/' comes back unchanged, without a dot.
            string[] subParts = mimeType.Split('/');
            if(subParts.Length>1)
            {
                return "." + subParts[subParts.Length-1].ToLower();
            }

            return mimeType;
        }

        /// <summary>
        /// Populate the available MimeTypes
        /// </summary>
        static void PopulateMimeTypes(out List<string> mimeTypes)
        {
            // The order of these entries decides which type SuggestType returns when a subtype
            // appears under more than one prefix.
            mimeTypes = new List<string>();
            mimeTypes.Add("snd/midi");
            mimeTypes.Add("snd/mp3");
            mimeTypes.Add("snd/qcp");
            mimeTypes.Add("snd/vnd.qcelp");
            mimeTypes.Add("snd/qcf");
            mimeTypes.Add("snd/mmf");
            mimeTypes.Add("snd/spf");
            mimeTypes.Add("snd/imy");
            mimeTypes.Add("snd/wav");
            mimeTypes.Add("snd/aac");
            mimeTypes.Add("snd/amr");
            mimeTypes.Add("snd/wma");
            mimeTypes.Add("image/bmp");
            mimeTypes.Add("image/bci");
            mimeTypes.Add("image/gif");
            mimeTypes.Add("image/png");
            mimeTypes.Add("image/jpeg");
            mimeTypes.Add("image/jpg");
            mimeTypes.Add("audio/mid");
            mimeTypes.Add("audio/mp3");
            mimeTypes.Add("audio/qcp");
            mimeTypes.Add("audio/vnd.qcelp");
            mimeTypes.Add("audio/qcf");
            mimeTypes.Add("audio/mmf");
            mimeTypes.Add("audio/spf");
            mimeTypes.Add("audio/imy");
            mimeTypes.Add("audio/wav");
            mimeTypes.Add("audio/aac");
            mimeTypes.Add("audio/amr");
            mimeTypes.Add("audio/wma");
            mimeTypes.Add("audio/hvs");
            mimeTypes.Add("audio/saf");
            mimeTypes.Add("audio/xmf");
            mimeTypes.Add("audio/mxmf");
            mimeTypes.Add("audio/xmf0");
            mimeTypes.Add("audio/xmf1");
            mimeTypes.Add("audio/dls");

            mimeTypes.Add("video/pmd");
            mimeTypes.Add("video/mp4");
            mimeTypes.Add("video/wmv");
            mimeTypes.Add("video/svg");
            mimeTypes.Add("video/svgz");

            mimeTypes.Add("brew/ssaver");
        }
    }
}
