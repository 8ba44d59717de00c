/*
 * Holds binary content together with its metadata: identifier, content type and length.
 * ImageAttachment fills that metadata from the bytes it is given.
 */
using Newtonsoft.Json;
using System;

namespace Reef
{
    //
    // Summary:
    //     Represents an <c>Attachment</c> exchanged with the server.
    public class Attachment
    {

        //
        // Summary:
        //     The Identifier the is used for this Attachment.
        [JsonProperty("identifier")]
        public Guid Identifier { get; set; }
        //
        // Summary:
        //     The content type of this attachment.
        [JsonProperty("contentType")]
        public string ContentType { get; set; }
        //
        // Summary:
        //     The content length of this attachment.
        [JsonProperty("contentLength")]
        public int ContentLength { get; set; }
        //
        // Summary:
        //     The content byte array.
        public byte[] Content { get; set; }

        public Attachment()
        {
            Identifier = Guid.NewGuid();
        }
    }

    public class ImageAttachment : Attachment
    {

        /// <summary>
        /// The length is taken from the array, so a null array gives ContentLength 0. The type is
        /// always image/jpeg whatever the bytes hold. The base constructor runs first and assigns a
        /// new Identifier.
        /// </summary>
        public ImageAttachment(byte[] Content)
        {
            this.Content = Content;
            this.ContentLength = (Content != null ? Content.Length : 0);
            this.ContentType = "image/jpeg";
        }
    }
}
