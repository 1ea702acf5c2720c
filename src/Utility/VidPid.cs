namespace EvveTia.Utility
{
    /// <summary>
    /// A USB vendor and product id as hex strings, such as "1532" and "00E8".
    /// </summary>
    public struct VidPid
    {
        public string strVID;
        public string strPID;

        public VidPid(string vid, string pid)
        {
            strVID = vid;
            strPID = pid;
        }

        public static bool operator ==(VidPid left, VidPid right)
        {
            return left.strVID == right.strVID && left.strPID == right.strPID;
        }

        public static bool operator !=(VidPid left, VidPid right)
        {
            return !(left == right);
        }
    }
}
