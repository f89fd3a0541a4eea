/*
 * Stand-in for Windows' Setupapi.dll, built as libSetupapi.so so that Mono finds it for Driver.cs.
 * Like Windows' Setupapi.dll it exports the wide InstallHinfSectionW and no plain InstallHinfSection.
 * It installs nothing: it appends the command line it is handed ("<section> <reboot mode> <INF path>")
 * to setupapi.app.log in the current folder, so that a run shows what the installer asked for.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>

void InstallHinfSectionW(void *hwnd, void *moduleHandle, const uint16_t *cmdLine, int nCmdShow)
{
    /* The command line comes as UTF-16, as Driver.cs marshals it; the log is written as UTF-8. */
    size_t length = 0;
    while (cmdLine[length] != 0)
    {
        length++;
    }

    char text[4 * 4096];
    char *in = (char *)cmdLine;
    char *out = text;
    size_t inLeft = 2 * length;
    size_t outLeft = sizeof text;
    iconv_t toUtf8 = iconv_open("UTF-8", "UTF-16LE");
    iconv(toUtf8, &in, &inLeft, &out, &outLeft);
    iconv_close(toUtf8);

    FILE *log = fopen("setupapi.app.log", "a");
    if (log != NULL)
    {
        fprintf(log, "%.*s\n", (int)(out - text), text);
        fclose(log);
    }
}
