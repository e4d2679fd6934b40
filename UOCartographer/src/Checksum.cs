/// <summary>
/// CRC-16 (polynomial 0x1021, most significant bit first) shared by the viewer and the server for
/// the last two bytes of every packet.
/// </summary>
internal static class Checksum
{
    internal static ushort CheckSum(byte[] data, int length, ushort crc)
    {
        for (int i = 0; i < length; i++)
        {
            crc ^= (ushort)(data[i] << 8);
            for (int bit = 0; bit < 8; bit++)
            {
                if ((crc & 0x8000) != 0)
                    crc = (ushort)((crc << 1) ^ 0x1021);
                else
                    crc = (ushort)(crc << 1);
            }
        }
        return crc;
    }
}
