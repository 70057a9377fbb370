namespace BCReport
{
    public static class crcc
    {
        // Feeds one byte to a Modbus CRC-16 (reflected polynomial 0xA001) kept as its low and
        // high bytes. Both start at 0xFF.
        public static void crc16byte(ref int xcrcLo, ref int xcrcHi, int xbyte)
        {
            int crc = ((xcrcHi << 8) | xcrcLo) ^ (xbyte & 0xFF);

            for (int i = 0; i < 8; i++)
            {
                if ((crc & 1) != 0)
                    crc = (crc >> 1) ^ 0xA001;
                else
                    crc >>= 1;
            }
            xcrcLo = crc & 0xFF;
            xcrcHi = (crc >> 8) & 0xFF;
        }
    }
}
