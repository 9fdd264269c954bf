/* Stand-in for the vendor's matrix32 driver library and two USB dongles behind it; not the real
   driver. Built by the projects that run the library (tests, example), never by the library. */
#include <string.h>

#define USER_CODE 24680
#define PORT 85
#define FIELDS 64

enum { ERR_NOT_READY = -1, ERR_NO_DONGLE = -2, ERR_USER_CODE = -3, ERR_RANGE = -4, ERR_NO_DETECT = -5 };

static struct { int serNr, model, version, mem[FIELDS]; } dongles[2] = { { 100001, 3, 210 }, { 100002, 4, 220 } };
static int ready, detecting;

short Init_MatrixAPI(int flag) { ready = 1; detecting |= flag != 0; return 0; }
short Release_MatrixAPI(void) { if (!ready) return ERR_NOT_READY; ready = 0; return 0; }
short Release_UsbMemDetect(void) { if (!detecting) return ERR_NO_DETECT; detecting = 0; return 0; }
int GetVersionAPI(void) { return 301; }
short Dongle_Count(short port) { return ready && port == PORT ? 2 : 0; }

static int check(int userCode, short dngNr, short port)
{
  if (!ready) return ERR_NOT_READY;
  if (port != PORT || dngNr < 1 || dngNr > 2) return ERR_NO_DONGLE;
  return userCode == USER_CODE ? 0 : ERR_USER_CODE;
}

static short copy(int userCode, int *data, short pos, short count, short dngNr, short port, int write)
{
  int err = check(userCode, dngNr, port);
  if (err) return err;
  if (pos < 0 || count < 0 || pos + count > FIELDS) return ERR_RANGE;
  int *mem = dongles[dngNr - 1].mem + pos;
  memcpy(write ? mem : data, write ? data : mem, count * sizeof(int));
  return count;
}

short Dongle_ReadData(int u, int *d, short c, short n, short p) { return copy(u, d, 0, c, n, p, 0); }
short Dongle_ReadDataEx(int u, int *d, short pos, short c, short n, short p) { return copy(u, d, pos, c, n, p, 0); }
short Dongle_WriteData(int u, int *d, short c, short n, short p) { return copy(u, d, 0, c, n, p, 1); }
short Dongle_WriteDataEx(int u, int *d, short pos, short c, short n, short p) { return copy(u, d, pos, c, n, p, 1); }

/* Memory size, model and version need no user code. */
short Dongle_MemSize(short n, short p) { int err = check(USER_CODE, n, p); return err ? err : FIELDS; }
int Dongle_Model(short n, short p) { int err = check(USER_CODE, n, p); return err ? err : dongles[n - 1].model; }
int Dongle_Version(short n, short p) { int err = check(USER_CODE, n, p); return err ? err : dongles[n - 1].version; }
int Dongle_ReadSerNr(int u, short n, short p) { int err = check(u, n, p); return err ? err : dongles[n - 1].serNr; }
/* No key has been written, so the flag is 0 once the checks pass. */
short Dongle_GetKeyFlag(int u, short n, short p) { return check(u, n, p); }
