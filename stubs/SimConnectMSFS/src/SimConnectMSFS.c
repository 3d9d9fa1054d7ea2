/*
 * Stand-in for the native SimConnect bridge Motion.Signal.SimConnectMSFS.dll. The real bridge talks to
 * Microsoft Flight Simulator, a host program that isn't here. This one serves the values that
 * stubs/Games writes for MSFS into the file /dev/shm/SimConnectMSFS: 12 doubles, [0] a frame counter
 * that the game advances after writing [1..11] (Category, Speed, Surge, Sway, Heave, Pitch, Roll,
 * Engine1, Engine2, Rotor, Tail: the SimDataIndex order of the MotionSignalSimConnectWrapper wrapper).
 * Exports the three calls the wrapper imports (cdecl): Start, GetData, Stop.
 */
#include <fcntl.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define NumberOfParameters 12

static const char *SharedFile = "/dev/shm/SimConnectMSFS";
static double _data[NumberOfParameters];
static const double *_shared;
static double _lastFrame;
static int _running;

/* Maps the game's file once it exists and is complete. */
static void MapShared(void)
{
    int fd = open(SharedFile, O_RDONLY);
    if (fd < 0)
    {
        return;
    }
    struct stat info;
    if (fstat(fd, &info) == 0 && info.st_size >= (off_t)sizeof(_data))
    {
        void *map = mmap(NULL, sizeof(_data), PROT_READ, MAP_SHARED, fd, 0);
        if (map != MAP_FAILED)
        {
            _shared = map;
        }
    }
    close(fd);
}

/* Starts the link; returns the number of values GetData serves. */
EXPORT int Start(void)
{
    memset(_data, 0, sizeof(_data));
    _lastFrame = 0;
    _running = 1;
    MapShared();
    return NumberOfParameters;
}

/*
 * The 12 values; [0] (IsUpdated) is 1 when the simulator has sent a new sample since the last call,
 * 0 when it has not or no simulator runs.
 */
EXPORT double *GetData(void)
{
    _data[0] = 0;
    if (!_running)
    {
        return _data;
    }
    if (_shared == NULL)
    {
        MapShared();
    }
    if (_shared != NULL && _shared[0] != _lastFrame)
    {
        _lastFrame = _shared[0];
        memcpy(&_data[1], &_shared[1], sizeof(double) * (NumberOfParameters - 1));
        _data[0] = 1;
    }
    return _data;
}

EXPORT void Stop(void)
{
    _running = 0;
    if (_shared != NULL)
    {
        munmap((void *)_shared, sizeof(_data));
        _shared = NULL;
    }
}
