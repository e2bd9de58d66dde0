/// <summary>
/// A proto handler: Unpack makes a copy holding one decoded message, Callback hands it on.
/// </summary>
public interface INetUnpackedCallBack
{
    INetUnpackedCallBack Unpack(byte[] buff);

    bool Callback(bool laterProcess);
}
