namespace ServidorVNC
{
    /// <summary>
    /// Command codes with fixed numeric values; reordering them changes the values on the wire.
    /// </summary>
    enum COMANDOS
    {
        AUTH = 0, OPEN = 1, CLOSE = 2, OK = 3, ERR = 4, OPENVNC = 5
    }
}
