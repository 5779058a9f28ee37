/* Stand-in for the native plug-in JDCZlibForUnity that src/JDCZlibWrapper.cs calls: compresses a
 * text into a zlib stream and back, handing on to the system zlib. The results stay valid until the
 * next call of the same function (the C# wrapper copies them at once, under its lock). */
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

static unsigned char *s_compressed;
static char *s_text;

void JDCZlibInitialize(void)
{
}

int JDCZlibCompress(const char *source, long *resultAddress, long *resultSize)
{
    uLong length = (uLong)strlen(source);
    uLongf size = compressBound(length);
    free(s_compressed);
    s_compressed = malloc(size);
    if (s_compressed == NULL || compress2(s_compressed, &size, (const Bytef *)source, length, Z_DEFAULT_COMPRESSION) != Z_OK) {
        return 0;
    }
    *resultAddress = (long)s_compressed;
    *resultSize = (long)size;
    return 1;
}

/* Inflates the whole stream; returns the text, null-terminated, or NULL when it is not zlib data. */
char *JDCZlibDeCompress(const unsigned char *source, int length)
{
    z_stream stream;
    size_t capacity = (size_t)length * 4 + 64;
    int status;
    memset(&stream, 0, sizeof(stream));
    if (inflateInit(&stream) != Z_OK) {
        return NULL;
    }
    free(s_text);
    s_text = malloc(capacity);
    stream.next_in = (Bytef *)source;
    stream.avail_in = (uInt)length;
    do {
        if (stream.total_out + 1 >= capacity) {
            capacity *= 2;
            s_text = realloc(s_text, capacity);
        }
        stream.next_out = (Bytef *)s_text + stream.total_out;
        stream.avail_out = (uInt)(capacity - stream.total_out - 1);
        status = inflate(&stream, Z_NO_FLUSH);
    } while (status == Z_OK);
    inflateEnd(&stream);
    if (status != Z_STREAM_END) {
        return NULL;
    }
    s_text[stream.total_out] = '\0';
    return s_text;
}
