/*
 * Wraps another HttpContent so that an upload can report its progress. The constructor copies the
 * inner content's headers, SerializeToStreamAsync copies the inner stream through a buffer of
 * fixed size, and Dispose also disposes the inner content.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Sends the wrapped content in chunks of bufferSize bytes and reports (bytes sent, total
    /// bytes) after each chunk. The wrapped content's headers are carried over.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        private readonly HttpContent content;
        private readonly int bufferSize;
        private readonly Action<long, long> progress;

        public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long> progress)
        {
            this.content = content;
            this.bufferSize = bufferSize;
            this.progress = progress;

            foreach (var header in content.Headers)
            {
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[bufferSize];
            // Without a Content-Length on the inner content, size is -1, and every progress call
            // gets -1 as its total.
            TryComputeLength(out long size);
            long uploaded = 0;

            using (Stream input = await content.ReadAsStreamAsync())
            {
                int length;
                // A read can return fewer than bufferSize bytes, so progress counts the bytes
                // actually written: 10000 bytes with bufferSize 4096 report 4096, 8192 and then
                // 10000.
                while ((length = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, length);
                    uploaded += length;
                    progress?.Invoke(uploaded, size);
                }
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            long? contentLength = content.Headers.ContentLength;
            length = contentLength ?? -1;
            return contentLength.HasValue;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The wrapper owns the inner content, so that content can't be used again once the
                // wrapper is disposed.
                content.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
