# 殲滅戦の判定。Rule.CheckAlive が文明ごとに実行する。
# units, buildings: その文明の生きているユニット数と建物数。alive: 生き残っているか。
alive = units + buildings > 0
