play(0)
