pass
