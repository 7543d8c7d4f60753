/* Stand-in for FileConversion.dll, another maker's native converter that FileExporter calls: only
 * the functions it calls. The DICOM files are made by Debian's dcmtk (img2dcm, pdf2dcm,
 * dump2dcm), run as child processes; MFER and XML are written here from the OBF file that
 * ECG.FileFormat.OBFWriter makes. Structures follow the field order of FileExporter's
 * initializers (sequential layout, strings as char *). */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/wait.h>

typedef struct {
    char *recordDateTime, *recordDate, *recordTime, *modality;
    char *patientID, *patientName, *patientDOB;
    char patientSex;
    char *patientHeight, *patientWeight, *patientRace, *patientRoomNum, *patientAccessNum, *patientDescription;
    char *hospital, *physician, *manufacturer, *deviceName, *appVersion, *subfixUID, *charSet, *windowWidth, *windowCenter;
} tDICOMHeaderInfo;

typedef struct {
    char *originality;
    int channelNo, samplesNo;
    char *sampleFrequency;
    int bitsAllocated;
    char *sampleInterpretation;
    int waveformDataLen;
} tECGRawData;

/* ---- child processes ---- */

static int run(char **argv)
{
    pid_t pid = fork();
    if (pid == 0) {
        execvp(argv[0], argv);
        _exit(127);
    }
    int status = 0;
    if (pid < 0 || waitpid(pid, &status, 0) < 0) return -1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

/* The header as (tag, value) pairs; values that are null or empty are left out. */
typedef struct { const char *tag; const char *value; } attribute;

static int header(const tDICOMHeaderInfo *h, attribute *out, int images)
{
    static char sex[2], size[32];
    sex[0] = h->patientSex; sex[1] = 0;
    /* FileExporter hands the height in centimetres; Patient's Size is in metres. */
    size[0] = 0;
    if (h->patientHeight && h->patientHeight[0]) snprintf(size, sizeof size, "%g", atof(h->patientHeight) / 100.0);
    attribute all[] = {
        { "0008,0005", h->charSet }, { "0008,0020", h->recordDate }, { "0008,0023", h->recordDate },
        { "0008,0030", h->recordTime }, { "0008,0033", h->recordTime }, { "0008,002a", h->recordDateTime },
        { "0008,0060", h->modality }, { "0008,0050", h->patientAccessNum }, { "0008,0070", h->manufacturer },
        { "0008,0080", h->hospital }, { "0008,0090", h->physician }, { "0008,1030", h->patientDescription },
        { "0008,1090", h->deviceName }, { "0010,0010", h->patientName }, { "0010,0020", h->patientID },
        { "0010,0030", h->patientDOB }, { "0010,0040", sex }, { "0010,1020", size },
        { "0010,1030", h->patientWeight }, { "0010,2160", h->patientRace }, { "0038,0300", h->patientRoomNum },
        { "0018,1020", h->appVersion }, { "0028,1050", images ? h->windowCenter : NULL }, { "0028,1051", images ? h->windowWidth : NULL },
    };
    int n = 0;
    for (size_t i = 0; i < sizeof all / sizeof all[0]; i++)
        if (all[i].value && all[i].value[0]) out[n++] = all[i];
    return n;
}

/* Runs a dcmtk converter with the header as -k tag=value keys. */
static void convert(const char *tool, const char *format, const char *source, const char *target, const tDICOMHeaderInfo *info)
{
    attribute attributes[32];
    int n = header(info, attributes, format != NULL);
    char *argv[112], keys[32][512];
    int a = 0;
    argv[a++] = (char *)tool;
    if (format) { argv[a++] = "-i"; argv[a++] = (char *)format; }
    argv[a++] = (char *)source;
    argv[a++] = (char *)target;
    for (int i = 0; i < n; i++) {
        snprintf(keys[i], sizeof keys[i], "%s=%s", attributes[i].tag, attributes[i].value);
        argv[a++] = "-k";
        argv[a++] = keys[i];
    }
    argv[a] = NULL;
    run(argv);
}

static void dump_header(FILE *f, const tDICOMHeaderInfo *info)
{
    attribute attributes[32];
    int n = header(info, attributes, 0);
    for (int i = 0; i < n; i++) {
        /* no VR given: dump2dcm takes each tag's VR from its dictionary */
        fprintf(f, "(%s) [%s]\n", attributes[i].tag, attributes[i].value);
    }
}

/* ---- image lists ---- */

static char **images;
static int image_count;

void NewIMGList(void)
{
    image_count = 0;
}

void AddIMGList(const char *source)
{
    images = realloc(images, sizeof(char *) * (image_count + 1));
    images[image_count++] = strdup(source);
}

void DeleteIMGList(void)
{
    for (int i = 0; i < image_count; i++) free(images[i]);
    free(images);
    images = NULL;
    image_count = 0;
}

/* The listed JPEG pages as one multi-frame Secondary Capture (encapsulated JPEG baseline); a
 * single page goes through img2dcm. */
void SaveJPG2DCM(const char *target, tDICOMHeaderInfo *info)
{
    if (image_count == 1) {
        convert("img2dcm", "JPEG", images[0], target, info);
        return;
    }
    if (image_count == 0) return;
    char first[4096];
    snprintf(first, sizeof first, "%s.first.dcm", target);
    convert("img2dcm", "JPEG", images[0], first, info);
    /* the first page's attributes (size, colour) are taken over for the multi-frame file */
    char dump[4096];
    snprintf(dump, sizeof dump, "%s.dump", target);
    char cmd[8400];
    snprintf(cmd, sizeof cmd, "dcmdump -q +L \"%s\" | grep -v -e '^(7fe0,0010)' -e '^  (fffe' -e '^(fffe' -e '^(0028,0008)' > \"%s\"", first, dump);
    if (system(cmd) != 0) { unlink(first); return; }
    FILE *f = fopen(dump, "a");
    if (!f) { unlink(first); return; }
    fprintf(f, "(0028,0008) IS [%d]\n(7fe0,0010) OB (PixelSequence)\n(fffe,e000) pi (no value available)\n", image_count);
    for (int i = 0; i < image_count; i++) fprintf(f, "(fffe,e000) pi =%s\n", images[i]);
    fprintf(f, "(fffe,e0dd) na (SequenceDelimitationItem)\n");
    fclose(f);
    char *argv[] = { "dump2dcm", "-q", "+Ug", dump, (char *)target, NULL };
    run(argv);
    unlink(dump);
    unlink(first);
}

/* The pages merged into one bitmap (height pixels, count pages) as one Secondary Capture. */
void SaveBMP2DCM(const char *target, const char *source, int height, int count, tDICOMHeaderInfo *info)
{
    (void)height; (void)count;
    convert("img2dcm", "BMP", source, target, info);
}

void ConvertPDFToDICOM(const char *target, const char *source, tDICOMHeaderInfo *info)
{
    convert("pdf2dcm", NULL, source, target, info);
}

/* A 12-lead ECG Waveform (interleaved int16 samples, 1 µV each) through dump2dcm. */
void ConvertRAWToDICOM(const char *target, tECGRawData *raw, short *waveform, tDICOMHeaderInfo *info)
{
    static const char *labels[] = { "I", "II", "III", "aVR", "aVL", "aVF", "V1", "V2", "V3", "V4", "V5", "V6" };
    char data[4096], dump[4096];
    snprintf(data, sizeof data, "%s.wave", target);
    snprintf(dump, sizeof dump, "%s.dump", target);
    FILE *w = fopen(data, "wb");
    if (!w) return;
    fwrite(waveform, sizeof(short), (size_t)raw->waveformDataLen, w);
    fclose(w);
    FILE *f = fopen(dump, "w");
    if (!f) { unlink(data); return; }
    fprintf(f, "(0002,0010) UI =LittleEndianExplicit\n(0008,0016) UI =TwelveLeadECGWaveformStorage\n");
    dump_header(f, info);
    fprintf(f, "(5400,0100) SQ (Sequence with undefined length)\n(fffe,e000) na (Item with undefined length)\n");
    fprintf(f, "(003a,0004) CS [%s]\n(003a,0005) US %d\n(003a,0010) UL %d\n(003a,001a) DS [%s]\n",
            strcmp(raw->originality, "ORIGIN") == 0 ? "ORIGINAL" : raw->originality, raw->channelNo, raw->samplesNo, raw->sampleFrequency);
    fprintf(f, "(003a,0200) SQ (Sequence with undefined length)\n");
    for (int ch = 0; ch < raw->channelNo && ch < 12; ch++)
        fprintf(f, "(fffe,e000) na (Item with undefined length)\n(003a,0203) SH [%s]\n(003a,0210) DS [1]\n(003a,0211) SQ (Sequence with undefined length)\n(fffe,e000) na (Item with undefined length)\n(0008,0100) SH [uV]\n(0008,0102) SH [UCUM]\n(0008,0104) LO [microvolt]\n(fffe,e00d) na (ItemDelimitationItem)\n(fffe,e0dd) na (SequenceDelimitationItem)\n(003a,021a) US 16\n(fffe,e00d) na (ItemDelimitationItem)\n", labels[ch]);
    fprintf(f, "(fffe,e0dd) na (SequenceDelimitationItem)\n(5400,1004) US %d\n(5400,1006) CS [%s]\n(5400,1010) OW =%s\n",
            raw->bitsAllocated, raw->sampleInterpretation, data);
    fprintf(f, "(fffe,e00d) na (ItemDelimitationItem)\n(fffe,e0dd) na (SequenceDelimitationItem)\n");
    fclose(f);
    char *argv[] = { "dump2dcm", "-q", "+Ug", dump, (char *)target, NULL };
    run(argv);
    unlink(dump);
    unlink(data);
}

/* ---- OBF to MFER and XML ---- */

typedef struct {
    char *keys[64], *values[64];
    int count;
    char *statements[64];
    int statement_count;
    char *lead_names[16];
    short *leads[16];
    int lead_count, samples;
} obf;

static const char *get(const obf *o, const char *key)
{
    for (int i = 0; i < o->count; i++)
        if (strcmp(o->keys[i], key) == 0) return o->values[i];
    return "";
}

/* OBF: "key=value" lines (see OBFWriter), STATEMENT= lines, and LEAD=name:v,v,... lines. */
static int read_obf(const char *path, obf *o)
{
    memset(o, 0, sizeof *o);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    char *line = NULL;
    size_t cap = 0;
    ssize_t len;
    while ((len = getline(&line, &cap, f)) > 0) {
        while (len > 0 && (line[len - 1] == '\n' || line[len - 1] == '\r')) line[--len] = 0;
        char *eq = strchr(line, '=');
        if (!eq) continue;
        *eq = 0;
        char *value = eq + 1;
        if (strcmp(line, "STATEMENT") == 0 && o->statement_count < 64) {
            o->statements[o->statement_count++] = strdup(value);
        } else if (strcmp(line, "LEAD") == 0 && o->lead_count < 16) {
            char *colon = strchr(value, ':');
            if (!colon) continue;
            *colon = 0;
            int n = 0;
            short *samples = malloc(sizeof(short) * (strlen(colon + 1) / 2 + 1));
            for (char *p = colon + 1; *p; ) {
                samples[n++] = (short)strtol(p, &p, 10);
                if (*p == ',') p++;
            }
            o->lead_names[o->lead_count] = strdup(value);
            o->leads[o->lead_count++] = samples;
            o->samples = n;
        } else if (o->count < 64) {
            o->keys[o->count] = strdup(line);
            o->values[o->count++] = strdup(value);
        }
    }
    free(line);
    fclose(f);
    return 1;
}

static void free_obf(obf *o)
{
    for (int i = 0; i < o->count; i++) { free(o->keys[i]); free(o->values[i]); }
    for (int i = 0; i < o->statement_count; i++) free(o->statements[i]);
    for (int i = 0; i < o->lead_count; i++) { free(o->lead_names[i]); free(o->leads[i]); }
}

/* MFER: tag, length (one byte below 128, else 0x80 + byte count and the length big-endian),
 * value. */
static void mfer(FILE *f, int tag, const void *value, size_t length)
{
    fputc(tag, f);
    if (length < 0x80) {
        fputc((int)length, f);
    } else {
        fputc(0x84, f);
        for (int shift = 24; shift >= 0; shift -= 8) fputc((int)(length >> shift) & 0xff, f);
    }
    fwrite(value, 1, length, f);
}

static int mfer_lead_code(const char *name)
{
    static const char *names[] = { "I", "II", "V1", "V2", "V3", "V4", "V5", "V6" };
    static const char *derived[] = { "III", "aVR", "aVL", "aVF" };
    for (int i = 0; i < 8; i++) if (strcmp(name, names[i]) == 0) return i + 1;
    for (int i = 0; i < 4; i++) if (strcmp(name, derived[i]) == 0) return 61 + i;
    return 0;
}

void ConvertOBFToMFER(const char *target, const char *source, const char *model, const char *company)
{
    obf o;
    if (!read_obf(source, &o)) return;
    FILE *f = fopen(target, "wb");
    if (!f) { free_obf(&o); return; }
    char preamble[32];
    memset(preamble, ' ', sizeof preamble);
    memcpy(preamble, "MFER Standard 12-lead ECG", 25);
    mfer(f, 0x40, preamble, sizeof preamble);
    unsigned char little = 1, dtype = 0, channels = (unsigned char)o.lead_count, sequences = 1;
    mfer(f, 0x01, &little, 1);
    unsigned char wave[2] = { 1, 0 };
    mfer(f, 0x08, wave, 2);
    int rate = atoi(get(&o, "SAMPLING"));
    unsigned char interval[4] = { 0, 0, (unsigned char)(rate & 0xff), (unsigned char)(rate >> 8) };
    mfer(f, 0x0B, interval, 4);
    unsigned char sensitivity[3] = { 0, (unsigned char)-6, 1 };
    mfer(f, 0x0C, sensitivity, 3);
    mfer(f, 0x0A, &dtype, 1);
    unsigned char block[4] = { (unsigned char)o.samples, (unsigned char)(o.samples >> 8), (unsigned char)(o.samples >> 16), (unsigned char)(o.samples >> 24) };
    mfer(f, 0x04, block, 4);
    mfer(f, 0x05, &channels, 1);
    mfer(f, 0x06, &sequences, 1);
    for (int ch = 0; ch < o.lead_count; ch++) {
        int code = mfer_lead_code(o.lead_names[ch]);
        unsigned char attribute[6] = { 0x09, 2, (unsigned char)(code & 0xff), (unsigned char)(code >> 8) };
        fputc(0x3F, f);
        fputc(ch, f);
        fputc(4, f);
        fwrite(attribute, 1, 4, f);
    }
    char text[512];
    snprintf(text, sizeof text, "%s^%s", company, model);
    mfer(f, 0x17, text, strlen(text));
    mfer(f, 0x81, get(&o, "PATIENT_NAME"), strlen(get(&o, "PATIENT_NAME")));
    mfer(f, 0x82, get(&o, "PATIENT_ID"), strlen(get(&o, "PATIENT_ID")));
    unsigned char age = (unsigned char)atoi(get(&o, "AGE"));
    mfer(f, 0x83, &age, 1);
    const char *sex = get(&o, "SEX");
    unsigned char sex_code = sex[0] == 'M' ? 1 : sex[0] == 'F' ? 2 : 0;
    mfer(f, 0x84, &sex_code, 1);
    const char *t = get(&o, "RECORD_TIME");
    if (strlen(t) >= 14) {
        int year = atoi((char[]){ t[0], t[1], t[2], t[3], 0 });
        unsigned char time[7] = { (unsigned char)(year & 0xff), (unsigned char)(year >> 8),
            (unsigned char)atoi((char[]){ t[4], t[5], 0 }), (unsigned char)atoi((char[]){ t[6], t[7], 0 }),
            (unsigned char)atoi((char[]){ t[8], t[9], 0 }), (unsigned char)atoi((char[]){ t[10], t[11], 0 }),
            (unsigned char)atoi((char[]){ t[12], t[13], 0 }) };
        mfer(f, 0x85, time, 7);
    }
    size_t bytes = (size_t)o.lead_count * o.samples * 2;
    unsigned char *data = malloc(bytes > 0 ? bytes : 1);
    for (int ch = 0; ch < o.lead_count; ch++)
        for (int i = 0; i < o.samples; i++) {
            unsigned short v = (unsigned short)o.leads[ch][i];
            data[(ch * o.samples + i) * 2] = v & 0xff;
            data[(ch * o.samples + i) * 2 + 1] = v >> 8;
        }
    mfer(f, 0x1E, data, bytes);
    free(data);
    mfer(f, 0x80, "", 0);
    fclose(f);
    free_obf(&o);
}

static void xml_text(FILE *f, const char *s)
{
    for (; *s; s++) {
        switch (*s) {
        case '<': fputs("&lt;", f); break;
        case '>': fputs("&gt;", f); break;
        case '&': fputs("&amp;", f); break;
        case '"': fputs("&quot;", f); break;
        default: fputc(*s, f);
        }
    }
}

static void xml_attribute(FILE *f, const char *name, const char *value)
{
    fprintf(f, " %s=\"", name);
    xml_text(f, value);
    fputc('"', f);
}

void ConvertOBFToXML(const char *target, const char *source, const char *model, const char *company)
{
    obf o;
    if (!read_obf(source, &o)) return;
    FILE *f = fopen(target, "w");
    if (!f) { free_obf(&o); return; }
    fputs("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ECG", f);
    xml_attribute(f, "model", model);
    xml_attribute(f, "company", company);
    fputs(">\n  <Patient", f);
    static const char *patient[][2] = { { "id", "PATIENT_ID" }, { "name", "PATIENT_NAME" }, { "birthday", "BIRTHDAY" }, { "sex", "SEX" }, { "age", "AGE" }, { "height", "HEIGHT" }, { "weight", "WEIGHT" } };
    for (int i = 0; i < 7; i++) xml_attribute(f, patient[i][0], get(&o, patient[i][1]));
    fputs("/>\n  <Hospital", f);
    xml_attribute(f, "name", get(&o, "HOSPITAL"));
    xml_attribute(f, "doctor", get(&o, "DOCTOR"));
    fputs("/>\n  <Record", f);
    xml_attribute(f, "time", get(&o, "RECORD_TIME"));
    xml_attribute(f, "sampling", get(&o, "SAMPLING"));
    fprintf(f, " samples=\"%d\" unit=\"uV\"/>\n", o.samples);
    const char *rhythm = get(&o, "RHYTHM");
    if (rhythm[0]) {
        static const char *names[] = { "HR", "PR", "QRS", "QT", "QTc", "Paxis", "QRSaxis", "Taxis" };
        fputs("  <Rhythm", f);
        char *copy = strdup(rhythm), *save = NULL;
        int i = 0;
        for (char *v = strtok_r(copy, ",", &save); v && i < 8; v = strtok_r(NULL, ",", &save)) xml_attribute(f, names[i++], v);
        free(copy);
        fputs("/>\n", f);
    }
    if (o.statement_count > 0) {
        fputs("  <Interpretation>\n", f);
        for (int i = 0; i < o.statement_count; i++) {
            fputs("    <Statement>", f);
            xml_text(f, o.statements[i]);
            fputs("</Statement>\n", f);
        }
        fputs("  </Interpretation>\n", f);
    }
    fputs("  <Waveform>\n", f);
    for (int ch = 0; ch < o.lead_count; ch++) {
        fputs("    <Lead", f);
        xml_attribute(f, "name", o.lead_names[ch]);
        fputc('>', f);
        for (int i = 0; i < o.samples; i++) fprintf(f, i ? " %d" : "%d", o.leads[ch][i]);
        fputs("</Lead>\n", f);
    }
    fputs("  </Waveform>\n</ECG>\n", f);
    fclose(f);
    free_obf(&o);
}
