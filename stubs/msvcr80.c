/* Stand-in for the host's C runtime (MSVCR80.dll): only the functions that the add-in calls.
 * Pointers are encoded by XOR with a value made once per process, so the encoding is reversible
 * and _encoded_null() is the encoding of a null pointer. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

static uintptr_t process_key(void)
{
    static uintptr_t key;
    if (key == 0)
        key = ((uintptr_t)&key ^ ((uintptr_t)getpid() << 4)) | 1;
    return key;
}

void *_encode_pointer(void *p)
{
    return (void *)((uintptr_t)p ^ process_key());
}

void *_decode_pointer(void *p)
{
    return (void *)((uintptr_t)p ^ process_key());
}

void *_encoded_null(void)
{
    return _encode_pointer(NULL);
}

void _cexit(void)
{
    fflush(NULL);
}
