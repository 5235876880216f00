/* Stand-in for the game's native plugin sqlite_unity_plugin: only its unzip calls, which GTLogoAndUpdater
 * imports, written on Debian's minizip. Booleans are ints, as the C# side marshals them. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <minizip/unzip.h>

typedef struct
{
    unzFile zip;
    FILE *output;
    char name[4096];
} ZipArchive;

static char *s_buffer = NULL;
static int s_buffer_size = 0;

int MallocUnZipBuffer(int size)
{
    free(s_buffer);
    s_buffer = malloc(size);
    s_buffer_size = s_buffer ? size : 0;
    return s_buffer != NULL;
}

void FreeUnZipBuffer(void)
{
    free(s_buffer);
    s_buffer = NULL;
    s_buffer_size = 0;
}

void *OpenZipArchive(const char *path)
{
    unzFile zip = unzOpen64(path);
    if (zip == NULL)
    {
        return NULL;
    }
    ZipArchive *archive = calloc(1, sizeof(ZipArchive));
    archive->zip = zip;
    return archive;
}

void *CloseZipArchive(ZipArchive *archive)
{
    unzClose(archive->zip);
    free(archive);
    return NULL;
}

int GotoFirstFileInZipArchive(ZipArchive *archive)
{
    return unzGoToFirstFile(archive->zip) == UNZ_OK;
}

int GotoNextFileInZipArchive(ZipArchive *archive)
{
    return unzGoToNextFile(archive->zip) == UNZ_OK;
}

int GotoFilePosInZipArchive(ZipArchive *archive, int num, int pos)
{
    unz_file_pos file_pos;
    file_pos.pos_in_zip_directory = pos;
    file_pos.num_of_file = num;
    return unzGoToFilePos(archive->zip, &file_pos) == UNZ_OK;
}

/* The current entry's name, kept in the archive until the next call. */
static int ReadCurrentName(ZipArchive *archive, unz_file_info64 *info)
{
    return unzGetCurrentFileInfo64(archive->zip, info, archive->name, sizeof(archive->name), NULL, 0, NULL, 0) == UNZ_OK;
}

int GetCurrentFileInfoInZipArchive(ZipArchive *archive, const char **path, uint64_t *size, uint64_t *num, uint64_t *pos)
{
    unz_file_info64 info;
    unz_file_pos file_pos;
    if (!ReadCurrentName(archive, &info) || unzGetFilePos(archive->zip, &file_pos) != UNZ_OK)
    {
        return 0;
    }
    *path = archive->name;
    *size = info.uncompressed_size;
    *num = file_pos.num_of_file;
    *pos = file_pos.pos_in_zip_directory;
    return 1;
}

int IsCurrentFileNameStartWith(ZipArchive *archive, const char *prefix)
{
    unz_file_info64 info;
    return ReadCurrentName(archive, &info) && strncmp(archive->name, prefix, strlen(prefix)) == 0;
}

/* False for a folder entry, or when the entry or the output can't be opened. */
int BeginUnCompress(ZipArchive *archive, const char *path)
{
    unz_file_info64 info;
    size_t length;
    if (!ReadCurrentName(archive, &info) || (length = strlen(archive->name)) == 0 || archive->name[length - 1] == '/')
    {
        return 0;
    }
    if (unzOpenCurrentFile(archive->zip) != UNZ_OK)
    {
        return 0;
    }
    archive->output = fopen(path, "wb");
    if (archive->output == NULL)
    {
        unzCloseCurrentFile(archive->zip);
        return 0;
    }
    return 1;
}

/* Writes the next buffer's worth: its byte count, 0 at the end, -1 when the entry can't be inflated or written. */
int UnCompress(ZipArchive *archive)
{
    int read = unzReadCurrentFile(archive->zip, s_buffer, s_buffer_size);
    if (read < 0 || (read > 0 && fwrite(s_buffer, 1, read, archive->output) != (size_t)read))
    {
        return -1;
    }
    return read;
}

int EndUnCompress(ZipArchive *archive)
{
    int ok = archive->output != NULL && fclose(archive->output) == 0;
    archive->output = NULL;
    return unzCloseCurrentFile(archive->zip) == UNZ_OK && ok;
}
