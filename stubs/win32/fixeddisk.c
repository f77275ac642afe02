/* Stand-in for a fixed disk. Windows installs onto a local fixed drive; Mono takes a filesystem it
   does not know, such as the overlay at the root of a container, for a drive of unknown type, so
   InstallerUtils.IsGoodDrive refuses every folder and the wizard falls back to the relative
   C:\Obrefen\CalveLor. Preloaded (LD_PRELOAD=<this folder>/build/libfixeddisk.so), this reports an
   overlay filesystem as ext4, which Mono counts as fixed; every other answer is the C library's. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <sys/vfs.h>

#define OVERLAYFS_SUPER_MAGIC 0x794c7630
#define EXT4_SUPER_MAGIC 0xEF53

/* statfs and statfs64 (the name a build with large file offsets calls) alike. */
#define FIXED_DISK(name, type)                                                  \
  __attribute__((visibility("default"))) int name(const char *path, type *buf) \
  {                                                                             \
    static int (*real)(const char *, type *);                                   \
    if (!real)                                                                  \
      real = (int (*)(const char *, type *))dlsym(RTLD_NEXT, #name);            \
    int rc = real(path, buf);                                                   \
    if (rc == 0 && buf->f_type == OVERLAYFS_SUPER_MAGIC)                        \
      buf->f_type = EXT4_SUPER_MAGIC;                                           \
    return rc;                                                                  \
  }

FIXED_DISK(statfs, struct statfs)
FIXED_DISK(statfs64, struct statfs64)
