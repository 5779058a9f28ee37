/* Stand-in for the native move-scoring engine jdScoring that src/WelsaRix/JDCScoringWrapper.cs
 * calls. Not the real engine: it scores a move by how much the phone moved in the move's samples.
 * The energy is the mean change of acceleration between samples; the classifier loaded for the move
 * may give, as its first number, the energy that scores full marks (1 when it gives none). */
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    long long currTime;
    double x, y, z;
} BufferedMove;

typedef struct {
    float rawScore;
    int rating;
    float energyAmount;
    float energyFactor;
} ScoreResult;

typedef struct Classifier {
    char *move;
    double fullEnergy;
    struct Classifier *next;
} Classifier;

static Classifier *s_classifiers;

static Classifier *find(const char *move, int moveLength)
{
    Classifier *c;
    for (c = s_classifiers; c != NULL; c = c->next) {
        if ((int)strlen(c->move) == moveLength && strncmp(c->move, move, moveLength) == 0) {
            return c;
        }
    }
    return NULL;
}

int load(const char *move, int moveLength, const unsigned char *source, int sourceLength)
{
    Classifier *c = find(move, moveLength);
    char number[32];
    int n = 0, i;
    if (sourceLength <= 0) {
        return 0;
    }
    if (c == NULL) {
        c = calloc(1, sizeof(Classifier));
        c->move = calloc(moveLength + 1, 1);
        memcpy(c->move, move, moveLength);
        c->next = s_classifiers;
        s_classifiers = c;
    }
    for (i = 0; i < sourceLength && n < 31; i++) {
        if ((source[i] >= '0' && source[i] <= '9') || source[i] == '.') {
            number[n++] = (char)source[i];
        } else if (n > 0) {
            break;
        }
    }
    number[n] = '\0';
    c->fullEnergy = n > 0 ? atof(number) : 0;
    if (c->fullEnergy <= 0) {
        c->fullEnergy = 1;
    }
    return 1;
}

void scoreMove(const char *move, int moveLength, double startTime, int duration,
               const BufferedMove *moveBuf, int bufLen, ScoreResult *info)
{
    Classifier *c = find(move, moveLength);
    double energy = 0, full = c != NULL ? c->fullEnergy : 1, score;
    int i;
    for (i = 1; i < bufLen; i++) {
        double dx = moveBuf[i].x - moveBuf[i - 1].x;
        double dy = moveBuf[i].y - moveBuf[i - 1].y;
        double dz = moveBuf[i].z - moveBuf[i - 1].z;
        energy += sqrt(dx * dx + dy * dy + dz * dz);
    }
    if (bufLen > 1) {
        energy /= bufLen - 1;
    }
    score = energy / full;
    if (score > 1) {
        score = 1;
    }
    info->rawScore = (float)score;
    info->energyAmount = (float)energy;
    info->energyFactor = (float)(energy / full);
    info->rating = score < 0.1 ? 0 : score < 0.35 ? 1 : score < 0.7 ? 2 : 3;
}

int closeScoreWrapper(void)
{
    while (s_classifiers != NULL) {
        Classifier *next = s_classifiers->next;
        free(s_classifiers->move);
        free(s_classifiers);
        s_classifiers = next;
    }
    return 1;
}
