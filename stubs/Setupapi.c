/*
 * Stand-in for Windows' Setupapi.dll, built as libSetupapi.so so that Mono finds it for Driver.cs.
 * InstallHinfSection installs nothing: it appends the command line it is handed to
 * setupapi.app.log in the current folder, so that a run shows which INF the installer asked for.
 */
#include <stdint.h>
#include <stdio.h>

void InstallHinfSection(void *hwnd, void *moduleHandle, const uint16_t *cmdLine, int nCmdShow)
{
    FILE *log = fopen("setupapi.app.log", "a");
    if (log == NULL)
    {
        return;
    }

    /* The command line comes as UTF-16, as Driver.cs marshals it; the log is written as UTF-8. */
    for (const uint16_t *c = cmdLine; c != NULL && *c != 0; c++)
    {
        uint32_t code = *c;
        if (code >= 0xD800 && code < 0xDC00 && c[1] >= 0xDC00 && c[1] < 0xE000)
        {
            code = 0x10000 + ((code - 0xD800) << 10) + (*++c - 0xDC00);
        }

        if (code < 0x80)
        {
            fputc((int)code, log);
        }
        else if (code < 0x800)
        {
            fputc((int)(0xC0 | (code >> 6)), log);
            fputc((int)(0x80 | (code & 0x3F)), log);
        }
        else if (code < 0x10000)
        {
            fputc((int)(0xE0 | (code >> 12)), log);
            fputc((int)(0x80 | ((code >> 6) & 0x3F)), log);
            fputc((int)(0x80 | (code & 0x3F)), log);
        }
        else
        {
            fputc((int)(0xF0 | (code >> 18)), log);
            fputc((int)(0x80 | ((code >> 12) & 0x3F)), log);
            fputc((int)(0x80 | ((code >> 6) & 0x3F)), log);
            fputc((int)(0x80 | (code & 0x3F)), log);
        }
    }

    fputc('\n', log);
    fclose(log);
}
