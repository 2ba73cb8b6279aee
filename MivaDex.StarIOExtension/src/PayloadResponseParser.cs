/*
 * Extends the framed-response parser by copying the located payload bytes out of the response into
 * Payload.
 */
using System;
using MivaDex.StarIOExtension;

class PayloadResponseParser : FramedResponseParser
{
    public PayloadResponseParser()
        : base()
    {
    }

    public override ParseResult Parse(byte[] response, int responseLength)
    {
        ParseResult ret = base.Parse(response, responseLength);
        if (ret != ParseResult.Success) { return ret; }

        // A zero-length frame returns Success without touching Payload, so Payload keeps its
        // earlier contents, which start as an empty array.
        if (PayloadLength == 0) { return ParseResult.Success; }

        byte[] payload = new byte[PayloadLength];
        System.Array.Copy(response, PayloadOffset, payload, 0, PayloadLength);
        Payload = payload;

        return ParseResult.Success;
    }

}
