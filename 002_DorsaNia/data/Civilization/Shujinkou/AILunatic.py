play(4)
