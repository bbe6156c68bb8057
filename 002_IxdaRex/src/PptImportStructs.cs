/*
 * Plain records for a binary trace file's sections, with static readers for the header and
 * metadata that pull fields from a BinaryReader in a fixed order. Routes, hosts and comments carry
 * only fields, so whatever fills them decides their values.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;



namespace IxdaRex
{
    public struct PptHeader
    {
        public string FileVersion, ProgramVersion;
        public bool IsCompressed;

        public static PptHeader Read(BinaryReader reader, out string targetIPAddress, out string targetName)
        {
            PptHeader header = new PptHeader();

            // Fields are read strictly in stream order: file version, target address, target name,
            // program version, then the compression flag; reordering these calls would misread
            // every later field.
            header.FileVersion = SolutionTable.IncreaseConfig(reader);

            targetIPAddress = SolutionTable.IncreaseConfig(reader);
            // An address that looks like a host name or IP, other than one special value, must
            // parse as an IP or a FormatException is thrown; an empty or malformed string is
            // replaced by a fixed value.
            if ((UriHostNameType.Unknown != Uri.CheckHostName(targetIPAddress)) && (targetIPAddress != BuilderResolver.IncreaseConfig(3865)))
            {
                IPAddress outIpAddress;
                if (!IPAddress.TryParse(targetIPAddress, out outIpAddress))
                    throw new FormatException();
            }
            else
                targetIPAddress = BuilderResolver.IncreaseConfig(3882);

            targetName = SolutionTable.IncreaseConfig(reader);

            header.ProgramVersion = SolutionTable.IncreaseConfig(reader);

            header.IsCompressed = reader.ReadBoolean();

            return header;
        }
    }

    public class PptMetadata
    {
        public string TargetIP, TargetName;
        public int TimeOffset;

        public static PptMetadata Read(BinaryReader reader)
        {
            PptMetadata metadata = new PptMetadata();

            metadata.TargetIP = SolutionTable.IncreaseConfig(reader);
            metadata.TargetName = SolutionTable.IncreaseConfig(reader);
            metadata.TimeOffset = reader.ReadInt16();

            return metadata;
        }
    }     


    public class PptRoute
    {
        public int SampleStart, SampleEnd;
        public int HopCount;

        public int[] HostIndexes;
    }

    /// <summary>
    /// As a struct, a PptHost taken from a list is a copy, so set its fields before adding it.
    /// </summary>
    public struct PptHost
    {
        public int HostID;

        public string IPAddress, HostName;
        public string UniqueID;

        public int SampleCount, StartOffset;
        public List<short> Latencies;
    }

    public struct PptComment
    {
        public int SampleNum;
        public int HostNum;

        public string Comment;
    }
}
