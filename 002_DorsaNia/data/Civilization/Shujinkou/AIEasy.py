play(1)
