/*
 * Stand-in for a 3270 terminal emulator's EHLLAPI library, which these machines lack. It is not
 * the emulator: one session "A" whose screen is loaded from the text file named by HLLAPI_SCREEN
 * (a line a row, 80 columns; each run of '_' is an unprotected input field, all else protected),
 * with no application behind it. Exports hllapi as the helper program calls it.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define COLS 80

static char *screen = NULL;    /* the presentation space, rows * COLS characters */
static char *protect = NULL;   /* 1 where the position is protected */
static int rows = 0;
static int size = 0;
static int cursor = 0;         /* 0-based */
static int connected = 0;

/* Loads the screen file and puts the cursor on the first input field. */
static int load_screen(void)
{
    const char *path = getenv("HLLAPI_SCREEN");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[1024];
    int i;

    if (!file)
        return 9;
    rows = 0;
    while (fgets(line, sizeof line, file))
    {
        size_t n = strcspn(line, "\r\n");
        screen = realloc(screen, (size_t)(rows + 1) * COLS);
        protect = realloc(protect, (size_t)(rows + 1) * COLS);
        memset(screen + rows * COLS, ' ', COLS);
        memcpy(screen + rows * COLS, line, n < COLS ? n : COLS);
        rows++;
    }
    fclose(file);
    size = rows * COLS;
    cursor = 0;
    for (i = size - 1; i >= 0; i--)
    {
        protect[i] = screen[i] != '_';
        if (!protect[i])
            cursor = i;
    }
    return 0;
}

/* First and last position of the field that holds pos: a run of the same protection. */
static void field_at(int pos, int *first, int *last)
{
    *first = pos;
    while (*first > 0 && protect[*first - 1] == protect[pos])
        (*first)--;
    *last = pos;
    while (*last < size - 1 && protect[*last + 1] == protect[pos])
        (*last)++;
}

/* Moves the cursor to the start of the next input field. */
static void tab(void)
{
    int i, pos;

    for (i = 1; i <= size; i++)
    {
        pos = (cursor + i) % size;
        if (!protect[pos] && (pos == 0 || protect[pos - 1]))
        {
            cursor = pos;
            return;
        }
    }
}

static int send_key(const char *data, int length)
{
    int i;

    for (i = 0; i < length; i++)
    {
        char c = data[i];
        if (c == '@' && i + 1 < length)
        {
            c = data[++i];
            if (c == 'T')
                tab();
            else if (c == 'C')
                load_screen();
            if (c != '@')
                continue;
        }
        if (protect[cursor])
            return 5;
        screen[cursor] = c;
        cursor = (cursor + 1) % size;
    }
    return 0;
}

/* One entry point for every function; a position comes in through returnCode. */
int hllapi(int *function, char *data, int *length, int *returnCode)
{
    int pos = *returnCode - 1;
    int first, last, n;

    if (*function == 1)
    {
        if (*length < 1 || data[0] != 'A')
            return *returnCode = 1;
        connected = load_screen() == 0;
        return *returnCode = connected ? 0 : 9;
    }
    if (!connected)
        return *returnCode = 1;
    switch (*function)
    {
    case 2:
        connected = 0;
        return *returnCode = 0;
    case 3:
        return *returnCode = send_key(data, *length);
    case 7:
        *length = cursor + 1;
        return *returnCode = 0;
    case 22:
        data[14] = (char)(rows & 0xff);
        data[15] = (char)(rows >> 8);
        data[16] = (char)(COLS & 0xff);
        data[17] = (char)(COLS >> 8);
        return *returnCode = 0;
    }
    if (pos < 0 || pos >= size)
        return *returnCode = 7;
    switch (*function)
    {
    case 8:
    case 15:
        if (*length < 0 || pos + *length > size)
            return *returnCode = 7;
        if (*function == 8)
            memcpy(data, screen + pos, (size_t)*length);
        else
            memcpy(screen + pos, data, (size_t)*length);
        return *returnCode = 0;
    case 33:
        if (protect[pos])
            return *returnCode = 5;
        field_at(pos, &first, &last);
        n = *length < last - first + 1 ? *length : last - first + 1;
        memcpy(screen + first, data, (size_t)n);
        return *returnCode = n < *length ? 6 : 0;
    case 34:
        field_at(pos, &first, &last);
        n = *length < last - first + 1 ? *length : last - first + 1;
        memcpy(data, screen + first, (size_t)n);
        *length = n;
        return *returnCode = 0;
    case 40:
        cursor = pos;
        return *returnCode = 0;
    }
    return *returnCode = 9;
}
