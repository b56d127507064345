/* Stand-in for kernel32's GetShortPathName on Linux, which has no kernel32 and no 8.3 short
   names: the short path is the path itself. Returns 0 where the path does not exist; where the
   buffer is too small, the size it needs, counting the terminating null, without filling it;
   else the length of the path copied into the buffer. */
#include <string.h>
#include <sys/stat.h>

int GetShortPathName(const char *pathName, char *shortName, int cbShortName)
{
    struct stat info;
    int length;

    if (pathName == NULL || stat(pathName, &info) != 0)
    {
        return 0;
    }

    length = (int)strlen(pathName);
    if (length >= cbShortName)
    {
        return length + 1;
    }

    memcpy(shortName, pathName, length + 1);
    return length;
}
