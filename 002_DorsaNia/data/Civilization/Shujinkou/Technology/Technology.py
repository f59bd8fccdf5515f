# ‹Zp‚ÌŒø‰Ê: Tec.Name() ‚ÍŠ®—¹‚µ‚½‹ZpAobj ‚Í‘ÎÛ‚ÌŽí—Þ‚Ì’l
if Tec.Name() == "’b˜B":
    obj.ATK += 2
    obj.BATK += 2
