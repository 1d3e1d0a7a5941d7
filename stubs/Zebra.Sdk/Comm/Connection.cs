// Stand-in for the Zebra SDK's Zebra.Sdk.Comm.Connection: a link to a printer, opened and closed by the
// caller; the printer object sends its data through it.
namespace Zebra.Sdk.Comm
{
    public interface Connection
    {
        void Open();

        /// <summary>Sends bytes to the printer.</summary>
        void Write(byte[] data);

        void Close();
    }
}
