/* Stand-in for the two Windows user32 entry points the project imports (Mono has neither):
 * no key is ever down, and EnableMenuItem changes nothing, answering as for an enabled item. */
#include <stdint.h>

int16_t GetKeyState(int32_t key) { (void)key; return 0; }

int32_t EnableMenuItem(void *menu, uint32_t item, uint32_t enable)
{
    (void)menu; (void)item; (void)enable;
    return 0; /* MF_ENABLED: the item's previous state */
}

int32_t ShowWindow(void *window, int32_t command) { (void)window; (void)command; return 0; }
