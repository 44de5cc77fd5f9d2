; A control pad with a button and a number box: each press of the button adds one to the
; number box. Assemble: python3 ../shared/tools/vmasm.py examples/demo.asm examples/demo.bin
;
; Data in BASE (the assembler has no names for data, so the addresses are written out):
;   0x100  pos    bytes of the current packet seen so far
;   0x101  byte   the byte just received
;   0x110  count  the number of presses, 32 bits
;   0x200  pkt    the current packet, up to 258 bytes: 55 N ID command data
; Control IDs: 1 the pad, 2 the button, 3 the number box.

.vectors main, -, -, -, -, -, -, -, -, -, -, -, -, -, -, -, serial

main:
	; the pad: create (id 1, type 1), Width 300 = 0x012C, Height 200
	send 0x55, 3, 0, 1, 1, 1
	send 0x55, 5, 1, 3, 0x2C, 0x01, 0, 0
	send 0x55, 5, 1, 4, 200, 0, 0, 0
	; the button: id 2, type 2, at RolX 40, RolY 130 (its top edge, up from the pad's
	; lower left corner), 100 x 60, text "+1" (text packet, command 16)
	send 0x55, 3, 0, 1, 2, 2
	send 0x55, 5, 2, 1, 40, 0, 0, 0
	send 0x55, 5, 2, 2, 130, 0, 0, 0
	send 0x55, 5, 2, 3, 100, 0, 0, 0
	send 0x55, 5, 2, 4, 60, 0, 0, 0
	send 0xAA, 0, 2, 16, "+1", 0
	; the number box: id 3, type 4, at RolX 160, RolY 130, 100 x 60
	send 0x55, 3, 0, 1, 3, 4
	send 0x55, 5, 3, 1, 160, 0, 0, 0
	send 0x55, 5, 3, 2, 130, 0, 0, 0
	send 0x55, 5, 3, 3, 100, 0, 0, 0
	send 0x55, 5, 3, 4, 60, 0, 0, 0
	; the window title: a text in the program file lies at its offset + 0x10000 (BASE's size)
	SETA title + 0x10000
	LST32 0
	INTF 0x0101
	; turn event 16 on: each byte the panel sends comes to "serial"
	SETA 16
	LST32 0
	SETA 1
	LST8 4
	INTF 0x0001
	SEI
	; start run
	send 0x55, 1, 0, 2
wait:
	GOTO wait

; Event 16: one byte of what the panel sent. Collects packets that start with 0x55; a packet
; 55 N ... is N + 3 bytes long (hello answers are 3, property answers 9, events 6).
serial:
	SETA 0
	LST32 0
	INTF 0x0002		; A = parameter 0, the byte
	ST8 0x101
	LD8 0x100
	IFT store		; inside a packet: keep the byte
	LD8 0x101
	SETB 0x55
	NE
	IFT done		; no packet starts here: skip the byte
store:
	LD8 0x100
	SETB 0x200
	ADD
	MOVB			; B = pkt + pos
	LD8 0x101
	STX8			; pkt[pos] = byte
	LD8 0x100
	SETB 1
	ADD
	ST8 0x100		; pos = pos + 1
	LD8 0x201
	SETB 3
	ADD
	MOVB			; B = N + 3
	LD8 0x100
	NE
	IFT done		; the packet is not complete yet (pkt[1] is set from pos 2 on)
	SETA 0
	ST8 0x100		; the next byte starts a new packet
	LD8 0x201
	SETB 3
	EQ
	IFF done		; not an event packet 55 03 01 ID flag 00
	LD8 0x203
	SETB 2
	EQ
	IFF done		; not the button
	LD8 0x204
	SETB 1
	EQ
	IFF done		; not its press (flag 01; 02 is the release)
	CALL press
done:
	RETI

; One press: count it and write the count to the number box's Value (property 8).
press:
	LD32 0x110
	SETB 1
	ADD
	ST32 0x110
	send 0x55, 5, 3, 8
	LD8 0x110
	LST8 0
	INTF 0x0003
	LD8 0x111
	LST8 0
	INTF 0x0003
	LD8 0x112
	LST8 0
	INTF 0x0003
	LD8 0x113
	LST8 0
	INTF 0x0003
	RET

title:
	.text "按钮计数 demo"
