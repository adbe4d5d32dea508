/* Stands in for the skate board's sensor bridge: waits for the game's announcement on UDP
 * 127.0.0.1:12345, then sends each "s0 s1" line from stdin as two floats (8 bytes, machine
 * byte order) to 127.0.0.1:10001. End of input ends it. Start it before the game. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <sys/socket.h>

#define BRIDGE_PORT 12345
#define GAME_PORT 10001

static void addr(struct sockaddr_in *a, int port) {
	memset(a, 0, sizeof *a);
	a->sin_family = AF_INET;
	a->sin_port = htons(port);
	a->sin_addr.s_addr = htonl(INADDR_LOOPBACK);
}

int main(void) {
	struct sockaddr_in me, game, from;
	socklen_t fromlen = sizeof from;
	char buf[512], line[256];
	float s[2] = { 0, 0 };
	int fd, n;

	fd = socket(AF_INET, SOCK_DGRAM, 0);
	if (fd < 0) {
		perror("socket");
		return 1;
	}
	addr(&me, BRIDGE_PORT);
	addr(&game, GAME_PORT);
	if (bind(fd, (struct sockaddr *)&me, sizeof me) < 0) {
		perror("bind 127.0.0.1:12345");
		return 1;
	}
	printf("waiting for the game's announcement on 127.0.0.1:%d\n", BRIDGE_PORT);
	fflush(stdout);
	n = recvfrom(fd, buf, sizeof buf, 0, (struct sockaddr *)&from, &fromlen);
	if (n < 0) {
		perror("recv");
		return 1;
	}
	if (n >= 4)
		memcpy(&s[0], buf, 4);
	printf("announcement received from port %d (%d bytes, %g); sending pairs to 127.0.0.1:%d\n",
		ntohs(from.sin_port), n, s[0], GAME_PORT);
	fflush(stdout);
	while (fgets(line, sizeof line, stdin)) {
		if (sscanf(line, "%f %f", &s[0], &s[1]) != 2) {
			fprintf(stderr, "skipped, want \"s0 s1\": %s", line);
			continue;
		}
		if (sendto(fd, s, sizeof s, 0, (struct sockaddr *)&game, sizeof game) != sizeof s)
			perror("sendto");
	}
	close(fd);
	return 0;
}
