/* Stand-in for the Matrix dongle vendor library (MATRIX32.DLL / MATRIX64.DLL): it reports no dongle attached. */
short Init_MatrixAPI(void) { return 0; }
short Release_MatrixAPI(void) { return 0; }
short Dongle_Count(short port) { return 0; }
int Dongle_Version(short nr, short port) { return -1; }
short Dongle_MemSize(short nr, short port) { return -1; }
int Dongle_ReadSerNr(int usercode, short nr, short port) { return -1; }
short Dongle_ReadData(int usercode, int *data, short count, short nr, short port) { return -1; }
short Dongle_WriteData(int usercode, int *data, short count, short nr, short port) { return -1; }
short Dongle_DecryptData(int usercode, int *block, short nr, short port) { return -1; }
short Dongle_EncryptData(int usercode, int *block, short nr, short port) { return -1; }
