/*
 * Stand-in for the PQMeeting_1080 camera and tracker device: instead of a camera it reads a text
 * file, tracker.txt in the working directory unless PQMEETING_INPUT names another path, again on
 * every call, so the file can be edited while the program runs. Lines:
 *   init N                     PMInit's result (no such line: 1)
 *   device N                   PMCheckDevice's result (no such line: 0)
 *   phone CX CY STATUS         box 0: class_id STATUS, centre (fractions 0..1)
 *   computer CX CY W H STATUS  box 1: class_id STATUS, centre and size (fractions 0..1)
 * Unknown lines are ignored. No file: no camera (PMInit and PMCheckDevice give -1, no boxes).
 * Build: gcc -shared -fPIC -o libPQMeeting_1080.so PQMeeting_1080.c
 */
#include <locale.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PM_BOX_COUNT 24
#define PM_CACHED_COUNT 5
#define PM_IMAGE_SIZE (1920 * 1080 * 3)

/* Mirrors the C# declarations in src/PQMeeting.cs (LayoutKind.Sequential, natural alignment).
 * PMProcessT fills only the fields the player reads and leaves the rest zero. */
typedef struct
{
    void *rgba;
    void *gray;
    void *mask;
    void *edge;
} PMFrameInfo;

typedef struct
{
    PMFrameInfo frame;
    unsigned char ok;
    void *lastPointers;
    int numLastPointers;
} PMDebugFrames;

typedef struct
{
    void *calibrationPointers;
    int numCalibrationPointers;
} PMCalibrationInfo;

typedef struct
{
    int class_id;
    float prob;
    float x;
    float y;
    float cx;
    float cy;
    float w;
    float h;
} PMBoundingBox;

typedef struct
{
    int id;
    float x;
    float y;
    float w;
    float h;
    int phone_status;
    int intersetTimes;
} PMBoundingBoxWidthCached;

typedef struct
{
    int frameId;
    PMFrameInfo frame;
    PMDebugFrames debug_frames;
    PMCalibrationInfo calibration_info;
    PMBoundingBox bbox[PM_BOX_COUNT]; /* box 0 phone, box 1 laptop */
    void *boxTable;
    PMBoundingBoxWidthCached bbox_cached[PM_CACHED_COUNT];
    int boxSize;
    int imageSize;
    unsigned char pmData[PM_IMAGE_SIZE]; /* a blank 1920x1080 RGB24 frame */
} PQMEETING_DATA;

typedef struct
{
    int found;      /* the file could be opened */
    int hasInit;
    int init;
    int hasDevice;
    int device;
    int hasPhone;
    float phone[2];
    int phoneStatus;
    int hasComputer;
    float computer[4];
    int computerStatus;
} TrackerInput;

/* Mono starts in the user's locale; the file's fractions are read in the C locale's format. */
static locale_t c_locale;

static const char *after_keyword(const char *line, const char *keyword)
{
    size_t length = strlen(keyword);
    if (strncmp(line, keyword, length) == 0 && (line[length] == ' ' || line[length] == '\t'))
    {
        return line + length;
    }
    return NULL;
}

static void read_input(TrackerInput *input)
{
    const char *path = getenv("PQMEETING_INPUT");
    char line[512];
    FILE *file;
    locale_t previous;

    memset(input, 0, sizeof(*input));
    if (path == NULL || path[0] == '\0')
    {
        path = "tracker.txt";
    }
    file = fopen(path, "r");
    if (file == NULL)
    {
        return;
    }
    input->found = 1;
    if (c_locale == (locale_t)0)
    {
        c_locale = newlocale(LC_ALL_MASK, "C", (locale_t)0);
    }
    previous = uselocale(c_locale);
    while (fgets(line, sizeof(line), file) != NULL)
    {
        const char *start = line;
        const char *rest;
        double v[5];

        while (*start == ' ' || *start == '\t')
        {
            start++;
        }
        if ((rest = after_keyword(start, "init")) != NULL && sscanf(rest, "%lf", &v[0]) == 1)
        {
            input->hasInit = 1;
            input->init = (int)v[0];
        }
        else if ((rest = after_keyword(start, "device")) != NULL && sscanf(rest, "%lf", &v[0]) == 1)
        {
            input->hasDevice = 1;
            input->device = (int)v[0];
        }
        else if ((rest = after_keyword(start, "phone")) != NULL && sscanf(rest, "%lf %lf %lf", &v[0], &v[1], &v[2]) == 3)
        {
            input->hasPhone = 1;
            input->phone[0] = (float)v[0];
            input->phone[1] = (float)v[1];
            input->phoneStatus = (int)v[2];
        }
        else if ((rest = after_keyword(start, "computer")) != NULL
                 && sscanf(rest, "%lf %lf %lf %lf %lf", &v[0], &v[1], &v[2], &v[3], &v[4]) == 5)
        {
            input->hasComputer = 1;
            input->computer[0] = (float)v[0];
            input->computer[1] = (float)v[1];
            input->computer[2] = (float)v[2];
            input->computer[3] = (float)v[3];
            input->computerStatus = (int)v[4];
        }
    }
    uselocale(previous);
    fclose(file);
}

int PMInit(float prob, float iou, float point_dis)
{
    TrackerInput input;
    (void)prob;
    (void)iou;
    (void)point_dis;
    read_input(&input);
    if (!input.found)
    {
        return -1;
    }
    return input.hasInit ? input.init : 1;
}

int PMCheckDevice(void)
{
    TrackerInput input;
    read_input(&input);
    if (!input.found)
    {
        return -1;
    }
    return input.hasDevice ? input.device : 0;
}

int PMProcessT(void *data, int debug, int save, int reset_phone, int reset_lap)
{
    PQMEETING_DATA *out = (PQMEETING_DATA *)data;
    TrackerInput input;
    int i;
    (void)debug;
    (void)save;
    (void)reset_phone;
    (void)reset_lap;

    read_input(&input);
    memset(out, 0, sizeof(*out));
    for (i = 0; i < PM_BOX_COUNT; i++)
    {
        out->bbox[i].class_id = -1;
    }
    if (input.hasPhone)
    {
        out->bbox[0].class_id = input.phoneStatus;
        out->bbox[0].cx = input.phone[0];
        out->bbox[0].cy = input.phone[1];
    }
    if (input.hasComputer)
    {
        out->bbox[1].class_id = input.computerStatus;
        out->bbox[1].cx = input.computer[0];
        out->bbox[1].cy = input.computer[1];
        out->bbox[1].w = input.computer[2];
        out->bbox[1].h = input.computer[3];
    }
    return 0;
}

int PMRelease(void)
{
    return 0;
}
