/*
 * Stand-in for Amazon S3 / MinIO: a small S3-compatible server (path-style addressing only) that
 * 005's S3StorageService (AWSSDK.S3) and 022's MinioClient (Minio SDK) reach through their own SDKs.
 * Listens where --urls says (e.g. http://127.0.0.1:9000); buckets and objects live in memory.
 * Signatures (the Authorization header, or the query parameters of presigned URLs: X-Amz-* or
 * AWSAccessKeyId/Expires/Signature) are accepted without being checked.
 *   PUT    /{bucket}                create the bucket (409 BucketAlreadyOwnedByYou when it exists)
 *   HEAD   /{bucket}                200, or 404 when missing
 *   GET    /{bucket}?location       <LocationConstraint/>
 *   GET    /{bucket}?list-type=2    ListObjectsV2 XML: prefix, max-keys, continuation-token, start-after
 *   PUT    /{bucket}/{key}          store the body (plain or aws-chunked); 404 NoSuchBucket
 *          with x-amz-copy-source: /{bucket}/{key}: copy that object's bytes instead, answer the
 *          CopyObjectResult XML; 404 NoSuchBucket / NoSuchKey when the source is missing
 *   GET    /{bucket}/{key}          the stored bytes (also for presigned GET URLs); 404 NoSuchKey
 *   HEAD   /{bucket}/{key}          the same headers without a body
 *   DELETE /{bucket}/{key}          204, also for a missing key as S3 does
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var buckets = new ConcurrentDictionary<string, ConcurrentDictionary<string, StoredObject>>();
XNamespace ns = "http://s3.amazonaws.com/doc/2006-03-01/";

IResult Error(int status, string code, string resource) =>
    Results.Content(new XElement("Error", new XElement("Code", code), new XElement("Message", code),
        new XElement("Resource", resource), code == "NoSuchBucket" ? new XElement("BucketName", resource) : null).ToString(), "application/xml", Encoding.UTF8, status);

app.MapMethods("/{bucket}/{**key}", new[] { "GET", "HEAD", "PUT", "DELETE" }, async (HttpContext context, string bucket, string? key) =>
{
    var request = context.Request;
    buckets.TryGetValue(bucket, out var objects);
    if (string.IsNullOrEmpty(key))
    {
        if (request.Method == "PUT")
        {
            return buckets.TryAdd(bucket, new()) ? Results.Ok() : Error(409, "BucketAlreadyOwnedByYou", bucket);
        }

        if (objects == null)
        {
            return Error(404, "NoSuchBucket", bucket);
        }

        if (request.Query.ContainsKey("location"))
        {
            return Results.Content(new XElement(ns + "LocationConstraint").ToString(), "application/xml");
        }

        return request.Method == "GET" ? List(bucket, objects, request.Query) : Results.Ok();
    }

    if (objects == null)
    {
        return Error(404, "NoSuchBucket", bucket);
    }

    switch (request.Method)
    {
        case "PUT" when request.Headers.ContainsKey("x-amz-copy-source"):
            var source = Uri.UnescapeDataString(request.Headers["x-amz-copy-source"].ToString().Split('?')[0]).TrimStart('/').Split('/', 2);
            if (!buckets.TryGetValue(source[0], out var sourceObjects))
            {
                return Error(404, "NoSuchBucket", source[0]);
            }

            if (source.Length < 2 || !sourceObjects.TryGetValue(source[1], out var original))
            {
                return Error(404, "NoSuchKey", $"/{string.Join('/', source)}");
            }

            var copy = objects[key] = original with { LastModified = DateTime.UtcNow };
            return Results.Content(new XElement(ns + "CopyObjectResult",
                new XElement(ns + "LastModified", copy.LastModified.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                new XElement(ns + "ETag", copy.ETag)).ToString(), "application/xml");
        case "PUT":
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var data = IsAwsChunked(request) ? DecodeAwsChunked(body.ToArray()) : body.ToArray();
            objects[key] = new StoredObject(data, request.ContentType ?? "application/octet-stream", DateTime.UtcNow,
                $"\"{Convert.ToHexStringLower(MD5.HashData(data))}\"");
            context.Response.Headers.ETag = objects[key].ETag;
            return Results.Ok();
        case "DELETE":
            objects.TryRemove(key, out _);
            return Results.NoContent();
        default:
            if (!objects.TryGetValue(key, out var stored))
            {
                return Error(404, "NoSuchKey", $"/{bucket}/{key}");
            }

            context.Response.Headers.ETag = stored.ETag;
            context.Response.Headers.LastModified = stored.LastModified.ToString("R");
            // Kestrel sends no body for HEAD but keeps the Content-Length.
            return Results.Bytes(stored.Data, stored.ContentType);
    }
});

app.Run();

IResult List(string bucket, ConcurrentDictionary<string, StoredObject> objects, IQueryCollection query)
{
    var prefix = (string)query["prefix"] ?? string.Empty;
    var after = (string)query["continuation-token"] ?? (string)query["start-after"] ?? string.Empty;
    var maxKeys = int.TryParse(query["max-keys"], out var max) ? max : 1000;
    var keys = objects.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(k, after) > 0)
        .OrderBy(k => k, StringComparer.Ordinal).ToList();
    var page = keys.Take(maxKeys).ToList();
    var result = new XElement(ns + "ListBucketResult",
        new XElement(ns + "Name", bucket), new XElement(ns + "Prefix", prefix), new XElement(ns + "KeyCount", page.Count),
        new XElement(ns + "MaxKeys", maxKeys), new XElement(ns + "IsTruncated", keys.Count > page.Count ? "true" : "false"),
        page.Count > 0 && keys.Count > page.Count ? new XElement(ns + "NextContinuationToken", page[^1]) : null,
        page.Select(k => objects.TryGetValue(k, out var o)
            ? new XElement(ns + "Contents", new XElement(ns + "Key", k),
                new XElement(ns + "LastModified", o.LastModified.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                new XElement(ns + "ETag", o.ETag), new XElement(ns + "Size", o.Data.Length),
                new XElement(ns + "StorageClass", "STANDARD"))
            : null));
    return Results.Content(result.ToString(), "application/xml");
}

// The AWS SDK streams uploads as aws-chunked: "<hex size>[;chunk-signature=…]\r\n<bytes>\r\n" up to a
// zero-size chunk, then optional trailers (checksums).
static bool IsAwsChunked(HttpRequest request) => request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-");

static byte[] DecodeAwsChunked(byte[] body)
{
    var decoded = new MemoryStream();
    for (var position = 0; ;)
    {
        var lineEnd = Array.IndexOf(body, (byte)'\n', position);
        var header = Encoding.ASCII.GetString(body, position, lineEnd - position).TrimEnd('\r');
        var size = Convert.ToInt32(header.Split(';')[0], 16);
        if (size == 0)
        {
            return decoded.ToArray();
        }

        decoded.Write(body, lineEnd + 1, size);
        position = lineEnd + 1 + size + 2;
    }
}

sealed record StoredObject(byte[] Data, string ContentType, DateTime LastModified, string ETag);
