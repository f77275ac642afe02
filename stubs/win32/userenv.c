/* Stand-in for userenv.dll: the functions NativeMethods calls. No logon succeeds here (see
   advapi32.c), so there is no token to load a profile for, and no profile to delete. */
#include "win32.h"

EXPORT BOOL LoadUserProfileW(void *token, void *profileInfo)
{
  (void)token, (void)profileInfo;
  return fail(ERROR_INVALID_HANDLE);
}

EXPORT BOOL UnloadUserProfile(void *token, void *profile)
{
  (void)token, (void)profile;
  return fail(ERROR_INVALID_HANDLE);
}

EXPORT BOOL DeleteProfileW(const WCHAR *sid, const WCHAR *profilePath, const WCHAR *computerName)
{
  (void)sid, (void)profilePath, (void)computerName;
  return fail(ERROR_FILE_NOT_FOUND);
}
