namespace WebCrawler.Models.WebScanner
{
    /// <summary>
    /// Тип содержимого OpenGraph
    /// </summary>
    public enum WebScannerOpenGraphTypeEnum
    {
        /// <summary>
        /// Тип OG неизвестен
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Обычная веб-страница (type="website").
        /// </summary>
        Website = 1,

        /// <summary>
        /// Статья, пост в блоге, новостная заметка. (type="article")
        /// </summary>
        Article = 2,

        /// <summary>
        /// Книга (type="book")
        /// </summary>
        Book = 3,

        /// <summary>
        /// Фильм (type="video.movie")
        /// </summary>
        VideoMovie = 4,

        /// <summary>
        /// Сериал (type="video.tv_show")
        /// </summary>
        VideoTvShow = 5,

        /// <summary>
        /// Видеофраагмент (эпизод из сериала) (type="video.episode")
        /// </summary>
        VideoEpisode = 6,

        /// <summary>
        /// Музыкальная композиция(type="music.song")
        /// </summary>
        MusicSong = 7,

        /// <summary>
        /// Музыкальный альбом (type="music.album")
        /// </summary>
        MusicAlbum = 8,

        /// <summary>
        /// Страница профиля человека (type="profile")
        /// </summary>
        Profile = 9,

        /// <summary>
        /// Публичное мероприятие (type="event")
        /// </summary>
        Event = 10,

        /// <summary>
        /// Продукт (type="product")
        /// </summary>
        Product = 11,

        /// <summary>
        /// Физическое расположение (type="place") 
        /// </summary>
        Place = 12,

        /// <summary>
        /// Плейлист (type="music.playlist")
        /// </summary>
        MusicPlaylist = 13,

        /// <summary>
        /// Компьютерная игра (type="game" или type="Game")
        /// </summary>
        Game = 14
    }
}
