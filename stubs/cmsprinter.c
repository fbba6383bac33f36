/*
 * Stand-in for the printer maker's native library, the driver of a card printer, which can't be
 * had here. It exports the calls that PrinterInterface binds, with the same signatures, and drives
 * no device: its attached printers are the files of the folder named by the environment variable
 * CMS_PRINTER_DIR, each file named as a printer and holding that printer's PrinterStatus number.
 * Every call writes one line saying what it did to logFilePath, or to standard output when none
 * is given.
 */
#include <dirent.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* CommonReturnCode.INVALIDARG */
#define INVALIDARG 3

typedef struct
{
    const char *imageFilePath;
    int XImage;
    int YImage;
    int imageWidth;
    int imageHeight;
} ImageDetailsContainer;

typedef struct
{
    const char *stringText;
    int stringStartX;
    int stringStartY;
    int stringEndX;
    int stringEndY;
    int stringFontSize;
    const char *stringFontWeight;
    const char *stringFontFamily;
    const char *stringAlignment;
} PrintStringContainer;

static void log_line(const char *logFilePath, const char *format, ...)
{
    FILE *out = stdout;
    va_list args;

    if (logFilePath != NULL && logFilePath[0] != '\0')
    {
        out = fopen(logFilePath, "a");
        if (out == NULL)
        {
            return;
        }
    }
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (out == stdout)
    {
        fflush(out);
    }
    else
    {
        fclose(out);
    }
}

static const char *text(const char *value)
{
    return value != NULL ? value : "";
}

/* Fills path with the file of a printer; returns 0 when that printer is attached, else -1. */
static int printer_path(const char *printerName, char *path, size_t size)
{
    const char *dir = getenv("CMS_PRINTER_DIR");
    struct stat info;

    if (dir == NULL || printerName == NULL || printerName[0] == '\0' || strchr(printerName, '/') != NULL)
    {
        return -1;
    }
    snprintf(path, size, "%s/%s", dir, printerName);
    if (stat(path, &info) != 0 || !S_ISREG(info.st_mode))
    {
        return -1;
    }
    return 0;
}

static int printer_attached(const char *printerName)
{
    char path[4096];
    return printer_path(printerName, path, sizeof path) == 0;
}

static int compare_names(const void *left, const void *right)
{
    return strcmp(*(char *const *)left, *(char *const *)right);
}

int GetFileVersion(const char *filePath, char **versionNo, unsigned int *versionSize, const char *logFilePath)
{
    char line[256] = "";
    FILE *file = filePath != NULL ? fopen(filePath, "r") : NULL;

    if (file == NULL)
    {
        log_line(logFilePath, "GetFileVersion: %s can't be read", text(filePath));
        return INVALIDARG;
    }
    if (fgets(line, sizeof line, file) == NULL)
    {
        line[0] = '\0';
    }
    fclose(file);
    line[strcspn(line, "\r\n")] = '\0';

    *versionNo = strdup(line);
    *versionSize = (unsigned int)strlen(line);
    log_line(logFilePath, "GetFileVersion: %s has version %s", filePath, line);
    return 0;
}

void FreeStringData(char **stringData)
{
    free(*stringData);
    *stringData = NULL;
}

int ReadLocalPrinters(char ***printers, unsigned int *printerCount, const char *logFilePath)
{
    const char *dir = getenv("CMS_PRINTER_DIR");
    DIR *folder = dir != NULL ? opendir(dir) : NULL;
    struct dirent *entry;
    char **names = NULL;
    unsigned int count = 0;

    if (folder == NULL)
    {
        int error = dir != NULL ? errno : ENOENT;
        log_line(logFilePath, "ReadLocalPrinters: folder %s can't be read: %s", text(dir), strerror(error));
        return error;
    }
    while ((entry = readdir(folder)) != NULL)
    {
        if (printer_attached(entry->d_name))
        {
            names = realloc(names, (count + 1) * sizeof *names);
            names[count++] = strdup(entry->d_name);
        }
    }
    closedir(folder);
    if (count > 0)
    {
        qsort(names, count, sizeof *names, compare_names);
    }

    *printers = names;
    *printerCount = count;
    log_line(logFilePath, "ReadLocalPrinters: %u printers in %s", count, dir);
    return 0;
}

void FreeLocalPrinters(char ***printers, unsigned int *printerCount)
{
    for (unsigned int index = 0; index < *printerCount; index++)
    {
        free((*printers)[index]);
    }
    free(*printers);
    *printers = NULL;
    *printerCount = 0;
}

int CheckPrinterStatus(const char *printerName, const char *logFilePath)
{
    char path[4096];
    int status = -1;
    FILE *file;

    if (printer_path(printerName, path, sizeof path) != 0 || (file = fopen(path, "r")) == NULL)
    {
        log_line(logFilePath, "CheckPrinterStatus: no printer %s", text(printerName));
        return -INVALIDARG;
    }
    if (fscanf(file, "%d", &status) != 1)
    {
        status = -1;
    }
    fclose(file);
    log_line(logFilePath, "CheckPrinterStatus: printer %s has status %d", printerName, status);
    return status;
}

int FeedSmartCardToPrinter(const char *printerName, int feedType, const char *logFilePath)
{
    if (!printer_attached(printerName))
    {
        log_line(logFilePath, "FeedSmartCardToPrinter: no printer %s", text(printerName));
        return INVALIDARG;
    }
    log_line(logFilePath, "FeedSmartCardToPrinter: printer %s fed a %s card", printerName,
             feedType == 1 ? "contactless" : "contacted");
    return 0;
}

int PrintAndEjectCard(const char *printerName, int isSmartCardGood, ImageDetailsContainer *image,
                      PrintStringContainer *text1, PrintStringContainer *text2, PrintStringContainer *text3,
                      const char *logFilePath)
{
    PrintStringContainer *texts[3] = { text1, text2, text3 };
    char line[4096];
    int used;

    if (!printer_attached(printerName))
    {
        log_line(logFilePath, "PrintAndEjectCard: no printer %s", text(printerName));
        return INVALIDARG;
    }
    used = snprintf(line, sizeof line, "PrintAndEjectCard: printer %s ejected a %s card; image '%s' at %d,%d size %dx%d",
                    printerName, isSmartCardGood ? "good" : "bad", text(image->imageFilePath),
                    image->XImage, image->YImage, image->imageWidth, image->imageHeight);
    for (int index = 0; index < 3 && used < (int)sizeof line; index++)
    {
        used += snprintf(line + used, sizeof line - used, "; text '%s' from %d,%d to %d,%d in %d %s %s %s",
                         text(texts[index]->stringText), texts[index]->stringStartX, texts[index]->stringStartY,
                         texts[index]->stringEndX, texts[index]->stringEndY, texts[index]->stringFontSize,
                         text(texts[index]->stringFontWeight), text(texts[index]->stringFontFamily),
                         text(texts[index]->stringAlignment));
    }
    log_line(logFilePath, "%s", line);
    return 0;
}

int EjectCardFromPrinter(const char *printerName, const char *logFilePath)
{
    if (!printer_attached(printerName))
    {
        log_line(logFilePath, "EjectCardFromPrinter: no printer %s", text(printerName));
        return INVALIDARG;
    }
    log_line(logFilePath, "EjectCardFromPrinter: printer %s ejected the card", printerName);
    return 0;
}

int RestartTargetPrinter(const char *printerName, int waitForRestart, const char *logFilePath)
{
    if (!printer_attached(printerName))
    {
        log_line(logFilePath, "RestartTargetPrinter: no printer %s", text(printerName));
        return -INVALIDARG;
    }
    log_line(logFilePath, "RestartTargetPrinter: printer %s %s", printerName,
             waitForRestart ? "restarted" : "is restarting");
    return waitForRestart ? 1 : 0;
}
