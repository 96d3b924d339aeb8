/* Stand-in for the native a4engine, which cannot be had here. It reads the package with libzip and
   answers from it: sheets from xl/workbook.xml and its rels, slides from ppt/presentation.xml.
   It evaluates no formula, and slides added in a session are counted but not written: save
   returns the package as it was loaded. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zip.h>

typedef struct { char *data; size_t len; } Buffer;
typedef struct { int engine; Buffer doc, name; int added; } session;

static Buffer copy(const void *data, size_t len)
{
    Buffer b = { malloc(len + 1), len };
    memcpy(b.data, data, len);
    b.data[len] = 0;
    return b;
}

/* The part's text, or NULL when the package lacks it; the caller frees it. */
static char *part(session *s, const char *name)
{
    zip_source_t *src = zip_source_buffer_create(s->doc.data, s->doc.len, 0, NULL);
    zip_t *zip = src ? zip_open_from_source(src, ZIP_RDONLY, NULL) : NULL;
    zip_stat_t st;
    char *text = NULL;
    if (!zip)
    {
        zip_source_free(src);
        return NULL;
    }
    zip_file_t *f = zip_stat(zip, name, 0, &st) == 0 ? zip_fopen(zip, name, 0) : NULL;
    if (f)
    {
        text = calloc(st.size + 1, 1);
        zip_fread(f, text, st.size);
        zip_fclose(f);
    }
    zip_close(zip);
    return text;
}

/* Copies the value of key (such as ` name="`) in the element at el into out, or "" when absent. */
static const char *attr(const char *el, const char *key, char *out)
{
    const char *end = strchr(el, '>'), *at = strstr(el, key);
    *out = 0;
    if (at && at < end)
    {
        at += strlen(key);
        snprintf(out, 256, "%.*s", (int)(strchr(at, '"') - at), at);
    }
    return out;
}

session *engine_open(int engine, Buffer data, Buffer name)
{
    session *s = calloc(1, sizeof *s);
    s->engine = engine;
    s->doc = copy(data.data, data.len);
    s->name = copy(name.data, name.len);
    return s;
}

Buffer engine_handshake(session *s)
{
    char out[65536] = "{}", sheet[256], id[256], target[256], key[300];
    char *book = part(s, s->engine == 2 ? "ppt/presentation.xml" : "xl/workbook.xml");
    char *rels = part(s, "xl/_rels/workbook.xml.rels");
    if (book && s->engine == 2)
    {
        strcpy(out, "{\"engine\":\"p2\"}");
    }
    else if (book && rels && s->engine == 0)
    {
        size_t n = snprintf(out, sizeof out, "{\"subsetId\":\"%s\",\"workbookSheets\":[", s->name.data);
        for (const char *p = book; (p = strstr(p, "<sheet ")); p++)
        {
            snprintf(key, sizeof key, " Id=\"%s\"", attr(p, ":id=\"", id));
            const char *rel = strstr(rels, key);
            while (rel && *rel != '<')
            {
                rel--;
            }
            attr(rel ? rel : "", " Target=\"", target);
            n += snprintf(out + n, sizeof out - n, "%s{\"name\":\"%s\",\"path\":\"%s%s\"}", out[n - 1] == '[' ? "" : ",",
                          attr(p, " name=\"", sheet), *target == '/' ? "" : "xl/", target + (*target == '/'));
        }
        snprintf(out + n, sizeof out - n, "]}");
    }
    free(book);
    free(rels);
    return copy(out, strlen(out));
}

Buffer engine_execute(session *s, Buffer request)
{
    char out[65536] = "{\"ok\":false}", target[300];
    char *json = copy(request.data, request.len).data;
    snprintf(target, sizeof target, "\"targetId\":\"%s\"", s->name.data);
    if (strstr(json, "\"op\":\"calculate\"") && strstr(json, target))
    {
        strcpy(out, "{\"ok\":true}");
    }
    else if (strstr(json, "\"op\":\"slide_add\""))
    {
        s->added++;
        strcpy(out, "{\"ok\":true}");
    }
    else if (strstr(json, "\"op\":\"deck_snapshot\""))
    {
        char *deck = part(s, "ppt/presentation.xml");
        int slides = s->added;
        for (const char *p = deck; p && (p = strstr(p, "<p:sldId ")); p++)
        {
            slides++;
        }
        size_t n = snprintf(out, sizeof out, "{\"ok\":true,\"deck\":{\"slides\":[");
        for (int i = 0; i < slides && n < sizeof out - 16; i++)
        {
            n += snprintf(out + n, sizeof out - n, "%s{}", i ? "," : "");
        }
        strcat(out, "]}}");
        free(deck);
    }
    free(json);
    return copy(out, strlen(out));
}

Buffer engine_save(session *s)
{
    return copy(s->doc.data, s->doc.len);
}

void engine_free(Buffer b)
{
    free(b.data);
}

void engine_close(session *s)
{
    free(s->doc.data);
    free(s->name.data);
    free(s);
}
