/*
 * Stand-in for ApiNotify.dll, the vendor's native Windows platform library, which can't be had here.
 * It keeps the MES and speech callbacks that MesEngine sets, and once the MES callback is set it reads,
 * on a thread of its own, the event lines of the file or FIFO that APINOTIFY_EVENTS names:
 *   mes<TAB>eventName<TAB>eventKey<TAB>eventObj              calls the MES callback
 *   nls<TAB>eventName<TAB>commUUID<TAB>index<TAB>ctxObj      calls the speech callback
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*ApiNotifyEventCallBack)(const char *eventName, const char *eventKey, const char *eventObj);
typedef void (*ApiNotifySpeechEvent)(const char *eventName, const char *commUUID, int index, const char *ctxObj);

static ApiNotifyEventCallBack volatile mes_callback;
static ApiNotifySpeechEvent volatile speech_callback;

static char *next_field(char **rest)
{
    char *field = *rest;
    char *tab;
    if (field == NULL)
    {
        return "";
    }
    tab = strchr(field, '\t');
    *rest = tab != NULL ? tab + 1 : NULL;
    if (tab != NULL)
    {
        *tab = '\0';
    }
    return field;
}

static void *read_events(void *path)
{
    FILE *events = fopen((const char *)path, "r");
    char *line = NULL;
    size_t size = 0;
    ssize_t len;
    if (events == NULL)
    {
        perror((const char *)path);
        free(path);
        return NULL;
    }
    while ((len = getline(&line, &size, events)) != -1)
    {
        char *rest = line;
        char *kind, *name, *key;
        while (len > 0 && (line[len - 1] == '\n' || line[len - 1] == '\r'))
        {
            line[--len] = '\0';
        }
        kind = next_field(&rest);
        name = next_field(&rest);
        key = next_field(&rest);
        if (strcmp(kind, "mes") == 0)
        {
            mes_callback(name, key, next_field(&rest));
        }
        else if (strcmp(kind, "nls") == 0)
        {
            int index = atoi(next_field(&rest));
            /* MesEngine sets the speech callback right after the MES one */
            for (int i = 0; speech_callback == NULL && i < 100; i++)
            {
                usleep(10000);
            }
            if (speech_callback != NULL)
            {
                speech_callback(name, key, index, next_field(&rest));
            }
        }
    }
    free(line);
    fclose(events);
    free(path);
    return NULL;
}

void SetApiNotifyCallback(ApiNotifyEventCallBack callback)
{
    const char *path = getenv("APINOTIFY_EVENTS");
    pthread_t thread;
    mes_callback = callback;
    if (callback != NULL && path != NULL && *path != '\0'
        && pthread_create(&thread, NULL, read_events, strdup(path)) == 0)
    {
        pthread_detach(thread);
    }
}

void InjectApiNotifySpeech(ApiNotifySpeechEvent callback)
{
    speech_callback = callback;
}
