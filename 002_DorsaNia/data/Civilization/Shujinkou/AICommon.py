# コンピュータの共通AI。Config.xml の CommonAI*Path で一度だけ実行され、
# AI<Level>.py が毎秒 play(レベル 0-4) を呼ぶ。採取の割り振りと攻撃の進め方は ComAI が行う。
def play(level):
    civ.SetResourcePercent(55, 25, 20, 0)
    if civ.PopulationRoom() <= 2:
        civ.Build("家")
    if civ.UnitTypeCount("農民") < 6 + 3 * level:
        civ.MakeUnit("農民")
    if civ.time > 90 - 15 * level and civ.BuildingTypeCount("魔方陣・赤") < 1 + level // 2:
        civ.Build("魔方陣・赤")
    if civ.BuildingTypeCount("神社") == 0:
        civ.Build("神社")
    if level >= 1:
        civ.Study("弓術")
    if level >= 2:
        civ.Study("鍛錬")
    civ.MakeUnit("赤の兵")
    civ.MakeUnit("青の兵")
    if level >= 1 and civ.UnitAttackerCount() >= 3 + 2 * level and civ.time > 300 - 50 * level:   # 練習: 攻撃してこない
        civ.Attack()
