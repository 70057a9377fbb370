namespace BCReport
{
    public static class crc32
    {
        // xs1 becomes the CRC-32 (IEEE) of its characters as 8 uppercase hex digits, a comma,
        // then xs1 itself.
        public static void ChecksumOnString(ref string xs1)
        {
            uint crc = 0xFFFFFFFF;

            foreach (char c in xs1)
            {
                crc ^= (byte)c;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 1) != 0)
                        crc = (crc >> 1) ^ 0xEDB88320;
                    else
                        crc >>= 1;
                }
            }
            xs1 = (~crc).ToString("X8") + "," + xs1;
        }
    }
}
