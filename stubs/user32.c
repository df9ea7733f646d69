/* Stand-in for the two Windows user32 calls that the converters make, built into libuser32.so
   beside the assemblies: there is no mouse cursor here, only the handle that is current. */
#include <stdint.h>

static intptr_t current;

/* The handle of a system cursor is its id. */
intptr_t LoadCursor(intptr_t instance, int32_t id)
{
    return id;
}

/* Makes cursor current and gives the one it replaces. */
intptr_t SetCursor(intptr_t cursor)
{
    intptr_t previous = current;
    current = cursor;
    return previous;
}
