/*
 * Declares delegate types for command-result notification and for send and receive callbacks on an
 * EncryptionStream.
 */
using GPCommon;
using GPProtocol;

namespace GPClient
{
    public delegate void CommandResultSubscription(object sender, CommandCode cmd, ErrorCode code);

    internal delegate void SendCommandCallback(EncryptionStream stream);

    internal delegate void ReceiveResultCallback(EncryptionStream stream, ErrorCode code);
}
