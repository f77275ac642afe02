/* Stand-in for advapi32.dll: the functions NativeMethods calls. The registry here is Mono's own
   (Microsoft.Win32.Registry); this native view of it holds no keys, so a key opens as not found.
   The machine has no Windows accounts, so every logon fails. */
#include "win32.h"

#define ERROR_LOGON_FAILURE 1326

EXPORT int RegOpenKeyExW(uintptr_t key, const WCHAR *subKey, DWORD options, DWORD samDesired, uintptr_t *result)
{
  (void)key, (void)subKey, (void)options, (void)samDesired;
  *result = 0;
  return ERROR_FILE_NOT_FOUND;
}

EXPORT int RegQueryValueExW(uintptr_t key, const WCHAR *valueName, void *reserved, DWORD *type, void *data, DWORD *dataSize)
{
  (void)key, (void)valueName, (void)reserved, (void)type, (void)data, (void)dataSize;
  return ERROR_INVALID_HANDLE;
}

EXPORT int RegEnumValueW(uintptr_t key, DWORD index, WCHAR *valueName, DWORD *valueNameSize, void *reserved, DWORD *type,
                         void *data, DWORD *dataSize)
{
  (void)key, (void)index, (void)valueName, (void)valueNameSize, (void)reserved, (void)type, (void)data, (void)dataSize;
  return ERROR_INVALID_HANDLE;
}

EXPORT int RegDeleteValueW(uintptr_t key, const WCHAR *valueName)
{
  (void)key, (void)valueName;
  return ERROR_INVALID_HANDLE;
}

EXPORT int RegCloseKey(uintptr_t key)
{
  return key ? 0 : ERROR_INVALID_HANDLE;
}

EXPORT BOOL LogonUserW(const WCHAR *userName, const WCHAR *domain, const WCHAR *password, DWORD logonType,
                       DWORD logonProvider, void **token)
{
  (void)userName, (void)domain, (void)password, (void)logonType, (void)logonProvider;
  *token = NULL;
  return fail(ERROR_LOGON_FAILURE);
}
