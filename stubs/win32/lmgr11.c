/* Stand-in for the maker's licence server client, lmgr11.dll. There is no licence server here:
   every checkout is refused, whatever the feature, version or licence file (no key or licence
   passes). */
#include "win32.h"

#define LM_NOSERVER (-3) /* cannot connect to a licence server */

EXPORT int lt_checkout(int policy, const char *featureName, const char *featureVersion, const char *licensePath)
{
  (void)policy, (void)featureName, (void)featureVersion, (void)licensePath;
  return LM_NOSERVER;
}
