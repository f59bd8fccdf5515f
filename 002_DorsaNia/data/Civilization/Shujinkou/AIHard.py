play(3)
