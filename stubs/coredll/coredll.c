/* Stands in for the Windows CE device library coredll.dll (mapped to libcoredll.so by the
 * program's App.config): PlaySound (MainForm alerts) and ChangeDisplaySettingsEx (CScreenRotate).
 * Each call appends a line to the file named by $COREDLL_LOG (default coredll.log in the current
 * folder) and reports success. Mono passes the strings as UTF-8. */
#include <stdio.h>
#include <stdlib.h>

static void record(const char *what, const char *text, long value)
{
    const char *path = getenv("COREDLL_LOG");
    FILE *file = fopen(path ? path : "coredll.log", "a");
    if (file) {
        fprintf(file, "%s %s%s%ld\n", what, text ? text : "", text ? " " : "", value);
        fclose(file);
    }
}

/* PlaySound(sound file, module, SND_* flags): the sound file and the flags */
int PlaySound(const char *sound, void *module, int flags)
{
    (void)module;
    record("PlaySound", sound, flags);
    return 1;
}

/* ChangeDisplaySettingsEx(device, 192-byte DEVMODE, ...): dmDisplayOrientation at offset 188 */
int ChangeDisplaySettingsEx(const char *device, const unsigned char *devmode, void *hwnd, int flags, void *param)
{
    unsigned long orientation = devmode[188] | devmode[189] << 8 | devmode[190] << 16 | (unsigned long)devmode[191] << 24;
    (void)device; (void)hwnd; (void)flags; (void)param;
    record("ChangeDisplaySettingsEx", NULL, (long)orientation);
    return 0; /* DISP_CHANGE_SUCCESSFUL */
}
