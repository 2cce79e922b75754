/*
 * Stand-in for the Windows library user32.dll, which Mono does not have: the one window function the plug-in
 * calls through P/Invoke (SendMessage, LayouterExperimentAccess.cs). The frame stand-in registers a handler that
 * delivers the message to Mono's Windows Forms windows; without a handler the message is not delivered (result 0).
 * DestroyIcon is mapped to libgdiplus by XDeskLayouter.dll.config.
 */
#include <stdint.h>

typedef intptr_t (*send_message_handler)(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam);

static send_message_handler handler;

void XDeskSetSendMessageHandler(send_message_handler h)
{
    handler = h;
}

intptr_t SendMessage(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return handler ? handler(hwnd, msg, wparam, lparam) : 0;
}
