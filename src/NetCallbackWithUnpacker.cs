/*
 * Wraps a protobuf message handler so that a template instance can decode a byte buffer into a
 * fresh copy that holds the decoded message. That copy later calls whichever of the two handler
 * forms it was built with. Unpack is called on the template and Callback on the returned copy.
 */
using ProtoBuf;

public class NetCallbackWithUnpacker<T> : INetUnpackedCallBack
    where T : IExtensible
{
    public delegate void NetCallBackUnpacked(T proto);
    private NetCallBackUnpacked handler = null;

    public delegate void NetCallBackUnpackedWithLaterTag(T proto, bool laterProcess);
    private NetCallBackUnpackedWithLaterTag handlerWithLaterTag = null;

    private T unpackedData; //this variable is used for saving the unpacked data.


    public NetCallbackWithUnpacker(NetCallBackUnpacked callbackHandler)
    {
        handler = callbackHandler;
        handlerWithLaterTag = null;
    }

    public NetCallbackWithUnpacker(NetCallBackUnpackedWithLaterTag callbackHandler)
    {
        this.handler = null;
        handlerWithLaterTag = callbackHandler;
    }

    /// <summary>
    /// Leaves this instance unchanged and returns null when neither handler is set.
    /// </summary>
    public INetUnpackedCallBack Unpack(byte[] buff)
    {
        NetCallbackWithUnpacker<T> result;
        if (handler != null)
        {
            result = new NetCallbackWithUnpacker<T>(handler);
        }
        else if (handlerWithLaterTag != null)
        {
            result = new NetCallbackWithUnpacker<T>(handlerWithLaterTag);
        }
        else
        {
            return null;
        }

        result.unpackedData = CmdBase.ProtoBufDeserialize<T>(buff);
        return result;
    }

    public void SetUnpackData(T data)
    {
        unpackedData = data;
    }
    
    //Invoke the handler.
    public bool Callback(bool laterProcess)
    {
        // A copy whose data was never set by Unpack or SetUnpackData returns false and calls
        // nothing.
        if (unpackedData == null)
        {
            return false;
        }

        if (handler != null)
        {
            handler(unpackedData);
        }
        else if (handlerWithLaterTag != null)
        {
            // Only this two-argument form receives laterProcess.
            handlerWithLaterTag(unpackedData, laterProcess);
        }

        return true;
    }
}
