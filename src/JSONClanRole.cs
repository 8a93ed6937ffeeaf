// A clan member's role as the server sends it ("clanRole"); a player who joins an open clan gets Member (2).
public enum JSONClanRole { Leader, Elder, Member, CoLeader }
