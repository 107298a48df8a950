/*
 * Stand-in for Windows' user32.dll, for running the LEDBlinky plug-ins under Mono.
 * Only the two calls the plug-ins make are here:
 * - FindWindowA: a window of a class exists while a program listens on the unix socket named
 *   after the class in the folder $USER32_WINDOWS_DIR (default /tmp/user32-windows); the handle
 *   is that socket's inode number, zero when no program listens.
 * - SendMessage with WM_COPYDATA: sends dwData (8 bytes), the text's length with its NUL (8 bytes)
 *   and the NUL-terminated UTF-8 text to that program, and returns the 8-byte answer it sends back;
 *   like Windows, 0 for a window that is gone.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <unistd.h>

#define WM_COPYDATA 0x4A

typedef struct {
    int64_t dwData;
    int64_t cbData;
    const char *lpData;
} COPYDATASTRUCT;

static char known_classes[16][256];
static ino_t known_handles[16];

static int window_path(const char *class_name, struct sockaddr_un *addr)
{
    const char *dir = getenv("USER32_WINDOWS_DIR");
    memset(addr, 0, sizeof *addr);
    addr->sun_family = AF_UNIX;
    return snprintf(addr->sun_path, sizeof addr->sun_path, "%s/%s", dir ? dir : "/tmp/user32-windows", class_name) < (int) sizeof addr->sun_path;
}

static int connect_window(const char *class_name)
{
    struct sockaddr_un addr;
    int fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (fd >= 0 && window_path(class_name, &addr) && connect(fd, (struct sockaddr *) &addr, sizeof addr) == 0)
        return fd;
    if (fd >= 0)
        close(fd);
    return -1;
}

void *FindWindowA(const char *class_name, const char *window_name)
{
    struct sockaddr_un addr;
    struct stat st;
    int fd = connect_window(class_name);
    (void) window_name;
    if (fd < 0 || !window_path(class_name, &addr) || stat(addr.sun_path, &st) != 0) {
        if (fd >= 0)
            close(fd);
        return 0;
    }
    close(fd);
    for (int i = 0; i < 16; i++) {
        if (known_handles[i] == st.st_ino || known_handles[i] == 0) {
            known_handles[i] = st.st_ino;
            snprintf(known_classes[i], sizeof known_classes[i], "%s", class_name);
            break;
        }
    }
    return (void *) (intptr_t) st.st_ino;
}

static int send_all(int fd, const void *data, size_t size)
{
    const char *p = data;
    while (size > 0) {
        ssize_t n = write(fd, p, size);
        if (n <= 0)
            return 0;
        p += n;
        size -= (size_t) n;
    }
    return 1;
}

intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wparam, COPYDATASTRUCT *data)
{
    int64_t answer = 0;
    int64_t size = (int64_t) strlen(data->lpData) + 1;
    (void) wparam;
    if (msg != WM_COPYDATA)
        return 0;
    for (int i = 0; i < 16; i++) {
        if (known_handles[i] != 0 && (intptr_t) known_handles[i] == (intptr_t) hwnd) {
            int fd = connect_window(known_classes[i]);
            if (fd < 0)
                return 0;
            if (!send_all(fd, &data->dwData, 8) || !send_all(fd, &size, 8)
                || !send_all(fd, data->lpData, (size_t) size) || read(fd, &answer, 8) != 8)
                answer = 0;
            close(fd);
            return (intptr_t) answer;
        }
    }
    return 0;
}
