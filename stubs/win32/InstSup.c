/* Stand-in for the maker's InstSup.dll, which holds getDecryptedString. It cannot decrypt: the
   result is always an empty string (malloc'd, as Mono frees a returned string with free). */
#include "win32.h"

EXPORT char *getDecryptedString(const char *encrypted)
{
  (void)encrypted;
  return strdup("");
}
