/*
 * Holds a fixed catalogue of loading-screen tips grouped by category and picks one at random.
 * GetHints builds the catalogue as new objects on each call; CreateLoadingHint wraps one catalogue
 * in an instance; GetHint draws a random category, then a random tip from it, trying not to return
 * the tip passed in. currentLoadHintIndex records which category the last draw came from.
 */
using System;
using UnityEngine;

/// <summary>
/// One tip: a heading and a body whose embedded "\n" sequences break it into lines.
/// </summary>
public class HintContext
{
    /// <summary>
    /// Several tips in a category share the same title, so titles do not identify a tip; GetHint
    /// compares object references instead.
    /// </summary>
    public string title;
    public string context;
}

/// <summary>
/// One category: a display label plus its tips.
/// </summary>
public class LoadHint
{
    /// <summary>
    /// Display label of the category; GetHint never reads it.
    /// </summary>
    public string type;
    /// <summary>
    /// Must hold at least one tip, because GetHint reads hints[0] for a category with a single tip.
    /// </summary>
    public HintContext[] hints;
}

/// <summary>
/// Plain class, not a component; instances come from CreateLoadingHint, since the public default
/// constructor leaves loadHints null and GetHint would then throw.
/// </summary>
public class LoadingHint
{
    /// <summary>
    /// -1 before the first GetHint; afterwards an index from 0 to loadHints.Length - 1.
    /// </summary>
    public int currentLoadHintIndex = -1;
    /// <summary>
    /// Assigned once, in CreateLoadingHint's initializer.
    /// </summary>
    private LoadHint[] loadHints;

    /// <summary>
    /// Static, and builds fresh arrays on every call, so two LoadingHint instances share no
    /// HintContext objects and a tip taken from one never matches a tip of the other in GetHint's
    /// reference check.
    /// </summary>
    public static LoadHint[] GetHints()
    {
        // The category order fixes what currentLoadHintIndex means: 0 account, 1 profile page, 2
        // training, 3 leaderboard, 4 ability areas, 5 games, 6 health, 7 mood, 8 settings.
        LoadHint[] loadHints = new LoadHint[]
        {
            new LoadHint()
            {
                // Account tips: Facebook login, keeping the password private, completing the
                // profile, privacy, password reset and the benefits of the paid tier; the last two
                // share a title.
                type = "帳號",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        title = "獨樂樂，不如眾樂樂",
                        context = "你可以利用Facebook帳號登入Brainastic，\n直接與Facebook上的朋友進行互動。"
                    },
                    new HintContext()
                    {
                        title = "個人資料要保密！",
                        context = "請慎重保管你的帳號和密碼！\n任何工作人員均不會直接詢問你帳戶密碼！"
                    },
                    new HintContext()
                    {
                        title = "資料補充？",
                        context = "在「我的帳戶」頁面中補充缺漏的個人資料，\n可於你日後忘記帳號時更快為你提供協助。"
                    },
                    new HintContext()
                    {
                        title = "保障用戶私隱",
                        context = "請放心！一切個人資料將被保密，絕不對外公開。"
                    },
                    new HintContext()
                    {
                        title = "忘記密碼？",
                        context = "登入時點選「忘記密碼」，輸入相關資訊以收取更新密碼通知電郵。"
                    },
                    new HintContext()
                    {
                        title = "Pro 版好處多！",
                        context = "升級為Pro 版用戶，你將獲得更全面精確的數據，助你更了解大腦表現。"
                    },
                    new HintContext()
                    {
                        title = "Pro 版好處多！",
                        context = "Pro 版用戶可率先試玩及享用更多精彩遊戲！"
                    }
                }
            },
            new LoadHint()
            {
                type = "我的資訊頁",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // The profile-page category has a single tip, about changing the avatar,
                        // so GetHint takes its else branch whenever it draws index 1.
                        title = "更換頭像",
                        context = "「頭像」圖片下有「更換」按鈕，\n點擊按鈕可以從「本機」中上傳圖片或即時拍照以更換「頭像」。"
                    }
                }
            },

            new LoadHint()
            {
                type = "訓練",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // Training tips: one successful session per day, four areas per session, a
                        // score target in each area and the weekly training record.
                        title = "每天一次的「訓練」！",
                        context = "訓練房的訓練每天只能成功完成一次，請盡力完成。"
                    },
                    new HintContext()
                    {
                        title = "訓練進度1",
                        context = "每次的訓練會進行4個範疇的訓練"
                    },
                    new HintContext()
                    {
                        title = "訓練進度2",
                        context = "每次的訓練每個範疇需要達到指定分數目標。"
                    },
                    new HintContext()
                    {
                        title = "訓練記錄",
                        context = "在訓練房的右上角有一個列表顯示你在本周的訓練日數。"
                    },
                }
            },

            new LoadHint()
            {
                type = "排行榜",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // Leaderboard tips: what the board is, its kinds, where the player's own
                        // rank shows, and the display cap of 999 after which ranks show as 999+.
                        title = "什麼是排行榜？",
                        context = "排行榜是Brainastic中的排名系統。\n如果你在某範疇或個人MVI中有非常突出的表現，便會被列入排行榜中。"
                    },
                    new HintContext()
                    {
                        title = "排行榜類別",
                        context = "「排行榜」分為個人MVI排行、各範疇MVI排行。"
                    },
                    new HintContext()
                    {
                        title = "個人排行名次",
                        context = "在任何一個排行榜中，個人排行名次會顯示於在於頂部。"
                    },
                    new HintContext()
                    {
                        title = "排行名次999+ ？",
                        context = "排行名次只能顯示至999名，若果超過了，則一律顯示為999+ "
                    },
                }
            },

            new LoadHint()
            {
                type = "範疇",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // Each tip defines one ability area measured by the games, with the area
                        // name in the title.
                        title = "什麼是「視覺空間」？",
                        context = "視覺空間是指我們處理視象資訊的能力，\n對物件的色彩、形狀、動態等的辨別能力及反應。"
                    },
                    new HintContext()
                    {
                        title = "什麼是「語文能力」？",
                        context = "語言能力是指與外界溝通的能力，\n以發聲為基礎來傳遞資訊，用以表達及交流意見及態度等。"
                    },
                    new HintContext()
                    {
                        title = "什麼是「專注力」？",
                        context = "專注力指忽略外在干擾，\n專注於某種事物或活動的能力，而不受到外界刺激或干擾。"
                    },
                    new HintContext()
                    {
                        title = "什麼是「執行力」？",
                        context = "執行力指將思想轉化成行動，再轉化成結果的能力。\n在運用執行力時，我們需要訂立目標，並透過思考達成它。"
                    },
                    new HintContext()
                    {
                        title = "什麼是「記憶力」？",
                        context = "記憶力的運作可分為三個階段，第一步是獲得資訊；\n第二階段為儲存；最後階段是取回，即是把資訊取出。"
                    },
                    new HintContext()
                    {
                        title = "什麼是「靈活性」？",
                        context = "靈活性是指在思考過程中，把某個概念轉換以及同時思考多個概念的能力。"
                    },
                }
            },

            new LoadHint()
            {
                type = "遊戲",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // One tip per mini game, titled with the game's name and describing what
                        // to watch and tap.
                        title = "集運中心",
                        context = "留意貨物的形狀和顏色，\n並盡快轉動接駁橋，令貨物落入正確的入口！！"
                    },
                    new HintContext()
                    {
                        title = "點蟲蟲",
                        context = "留意所有的蟲蟲！\n當中只有一隻是獨特的存在，請點選牠出來吧！！"
                    },
                    new HintContext()
                    {
                        title = "雪地破冰",
                        context = "留意下方出現的題目，\n並快速點選正確的數字冰塊，在時限之內令最多的冰塊消失！！"
                    },
                    new HintContext()
                    {
                        title = "由小到大",
                        context = "留意畫面出現的標籤，\n標籤上會出現形形式式的代表數量的圖案，請由小到大點選出來！！"
                    },
                    new HintContext()
                    {
                        title = "升降機",
                        context = "留意升降機內的提示和樓層的顏色。\n快速選擇正確答案！！"
                    },
                    new HintContext()
                    {
                        title = "泡泡配對",
                        context = "留意帆船下方出現的兩組文字，其中一組會出現錯別字，\n請在帆船被大浪吞噬之前，點選正確答案！！"
                    },
                    new HintContext()
                    {
                        title = "記憶森林",
                        context = "留意火炎出現的位置，在蓋上卡牌後，\n點選除火炎外的其他卡牌！！"
                    },
                    new HintContext()
                    {
                        title = "行山用品",
                        context = "留意逐一出現的星星，然後留意它們出現的次序，\n並依照提示順序點選出來！！"
                    },
                    new HintContext()
                    {
                        title = "迴轉壽司",
                        context = "留意輸送帶上的壽司，\n每一款壽司你只可以進食一次！！"
                    },
                    new HintContext()
                    {
                        title = "變色燈泡",
                        context = "留意燈泡原本的顏色位置，在關燈變色後，\n選點原本顏色的燈泡！！"
                    },
                    new HintContext()
                    {
                        title = "圖騰拼圖",
                        context = "請將不同形狀的圖騰拼圖，\n密舖整個遊戲區吧 ！！"
                    },
                    new HintContext()
                    {
                        title = "種菇得菇",
                        context = "留意菇的各種特徵，\n點選出能夠符合條件的組合。"
                    },
                    new HintContext()
                    {
                        title = "下雨天",
                        context = "留意畫面上方的雨傘特徵，\n並正確找出符合所有特徵的雨傘。"
                    },
                    new HintContext()
                    {
                        title = "電線桿",
                        context = "留意電線上不斷出現的圖案，\n然後點擊電線桿不斷切換當中的圖案來配合。"
                    },
                    new HintContext()
                    {
                        title = "達摩公仔",
                        context = "留意掛畫上的提示，\n並將畫面中央的木塊分別拉到左右兩邊的入口，\n或點擊消除。"
                    },
                    new HintContext()
                    {
                        title = "昔日光影",
                        context = "留意菲林底片上會出現不同的顏色和影像，\n請提照提示點擊出正確的底片。"
                    },
                    new HintContext()
                    {
                        title = "魚樂無窮",
                        context = "留意池塘中鯉魚的顏色和花紋，\n令相同顏色但不同花紋的鯉魚配成一對。"
                    },
                    new HintContext()
                    {
                        title = "彩色電視",
                        context = "留意電視畫面上出現的顏色色格，\n請點擊當中最多的一款顏色。"
                    },

                }
            },

            new LoadHint()
            {
                type = "健康",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // Health tips, the largest category; the brain-care and general health
                        // tips each repeat one title, which is why reference comparison matters
                        // here.
                        title = "護腦小貼士",
                        context = "常用腦袋：\n大腦的發展是依循「用進廢退」原則，\n故要多從事益智活動，學習新事物，\n創造新的感官經驗，莫凡事都一成不變"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "注重營養：\n三高纖、少鹽與低脂，多攝取蛋白質、Omega-3、維他命 B 、葉酸與天然抗氧化（維他命 C、E、貝他胡蘿蔔素）食物。\n例如牛奶、新鮮海魚、深色蔬菜、水果、全穀類、綠茶和紅酒等。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "均衡飲食：\n飲食應跟隨「健康飲食金字塔」，\n多吃不同的食物以吸收不同的營養，避免忽略某些營養。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "規律運動：\n運動可以刺激腦部，讓人產生愉悅及滿足感，減緩神經細胞的流失。\n建議養成良好運動習慣，如每天步行三十分鐘。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "維持社交活動：\n多參與社交活動，避免孤立自己。\n文獻證實，常與身邊人互動者，除心智不易衰退外，壽命也會較長。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "保持心境開朗：\n研究發現，壓力荷爾蒙會造成神經元死亡，破壞腦部細胞。\n因此應學習調適壓力，如練習放鬆和正向思考。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "養成充足睡眠的習慣：\n每天需維持六至八小時的睡眠時間。\n若無法充分休息，會使大腦功能受損，更會增加中風機會。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "遠離煙酒：\n不要抽煙、酗酒與吸毒，因會破壞腦部健康，引發器官和身體組織的病變。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "注意體重、血壓、血糖和膽固醇：\n避免進食肥膩食物以防止患上心臟病、高血壓、糖尿病及腦退化症。\n密切關注身體指數，必要時尋求醫療協助，切勿輕視其併發症對大腦的潛在威脅。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "定時進餐：\n三餐依時進食可以減少腦部營養不平衡的情況，亦能避免因「肚餓」而引起煩躁及情緒不安。\n研究亦指出，吃早餐能幫助集中精神。"
                    },
                    new HintContext()
                    {
                        title = "護腦小貼士",
                        context = "注意頭部安全：\n保護大腦免受意外撞擊，降低頭部遭受外來傷害的風險。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "疲勞時別硬撐！\n否則會積勞成疾，百病纏身。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "患病時別硬撐！\n如果漠視頭痛發熱、咳嗽、乏力等症狀，將釀成重症。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "起居上別硬撐！\n晚上頭昏思睡時，不可強用咖啡、濃茶去刺激神經，\n以免引發神經衰弱、高血壓等。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "熬夜是皮膚保健的大敵，\n睡眠不足，會使皮膚細胞活動失常，\n影響表皮細胞的活力，所以每天至少要睡8個小時。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "一個香甜的好覺可以消除疲勞，活躍皮膚細胞，延緩皮膚老化。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "每天飲用6 - 8杯開水，有助排出身體毒素。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "適量運動：\n有助延緩衰老。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "適量運動：\n增強抗病能力，預防傷風感冒。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "適量運動：\n增強心肺功能。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "適量運動：\n能有效地控制體重。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "適量運動：\n增強養分對腦部的供應。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "適量運動：\n預防骨質疏鬆症。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "多享受陽光：\n紫外綫不僅有助消滅細菌，還可以增強身體對鈣的吸收。"
                    },
                    new HintContext()
                    {
                        title = "健康小貼士",
                        context = "關掉電視電腦：\n嘗試習慣早1個小時關上電視電腦，進行眼部舒緩運動，\n令強光刺激消減後才入睡，能有助提升睡眠質素。"
                    }
                }
            },

            new LoadHint()
            {
                type = "心情",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // Mood tips on relaxing, the later ones sharing one title.
                        title = "深深呼吸一口氣",
                        context = "深呼吸運動對放鬆心情有非常奇妙的作用，\n每天練習深呼吸有助於撫平焦慮。"
                    },
                    new HintContext()
                    {
                        title = "聆聽讓人平靜的音樂",
                        context = "你可能喜歡狂奏硬派搖滾樂，\n但要放鬆心情，請尋找一些能撫慰人心的緩慢曲調。"
                    },
                    new HintContext()
                    {
                        title = "與動物相處",
                        context = "花點時間和寵物相處的人比很少接觸動物的人有較低的血壓，而且更少壓力。"
                    },
                    new HintContext()
                    {
                        title = "芳香療法",
                        context = "芳香療法裡有很多受歡迎的味道包括薰衣草、薄荷和桉樹，\n都含有鎮靜效果使人放鬆。"
                    },
                    new HintContext()
                    {
                        title = "泡一個暖水澡",
                        context = "溫水有助釋放體內減壓的內啡肽，\n因此請每天都嘗試享受20分鐘的熱水浴。"
                    },
                    new HintContext()
                    {
                        title = "暫時放下你的手機",
                        context = "關掉手機或把它留在視線範圍外，\n這樣你就不會每隔數分鐘就不自主地查看手機。"
                    },
                    new HintContext()
                    {
                        title = "花一些時間獨處",
                        context = "常常是身邊的人最讓我們焦慮，\n所以請花一些時間讓自己獨處吧。"
                    },
                    new HintContext()
                    {
                        title = "放鬆心情小提示：",
                        context = "閉上眼睛，聆聽自己的呼吸。\n確保你處於一個安靜的地方。\n感受著空氣進入體內，然後慢慢呼出。"
                    },
                    new HintContext()
                    {
                        title = "放鬆心情小提示：",
                        context = "晚上躺在戶外開闊的場地，\n仰望上頭的天空和星星。"
                    },
                    new HintContext()
                    {
                        title = "放鬆心情小提示：",
                        context = "盡量坐在陽光下，即使身處室內也如此。\n太陽的溫暖和光線能幫助舒緩你的情緒。"
                    },
                    new HintContext()
                    {
                        title = "放鬆心情小提示：",
                        context = "用你最享受的寫作方式寫一些東西。\n或者把腦海里任何想到的東西都寫下來。寫日記可以讓人平靜。"
                    },
                    new HintContext()
                    {
                        title = "放鬆心情小提示：",
                        context = "躺在地板、沙發、躺椅上，或只是靜靜的待在房間裹，\n慢慢呼吸，聆聽音樂。想想美好的時光，然後微笑。"
                    },
                    new HintContext()
                    {
                        title = "放鬆心情小提示：",
                        context = "點燃蠟燭，關燈，在沒有噪音的環境下放鬆。"
                    },

                }
            },

            new LoadHint()
            {
                type = "設定",
                hints = new HintContext[]
                {
                    new HintContext()
                    {
                        // Settings tips: upgrading by QR code scan, logging out on shared devices
                        // and scheduling training reminders.
                        title = "QR Code 掃瞄",
                        context = "如果你持有NGO 專用的Pro 版QR Code，你可以進入設定頁，\n打開「QR Code 掃瞄」功能，將自己的帳號升級。"
                    },
                    new HintContext()
                    {
                        title = "登出",
                        context = "如果你是使用公共的流動設置來遊玩智活無限，\n請謹記離開前進入設定頁，點擊「登出」，確保你的帳號不被其他人使用。"
                    },
                    new HintContext()
                    {
                        title = "設定訓練提示",
                        context = "你可以按照個人喜好，設定訓練的日子和時間。\n當到達指定時間，系統會發出通知提醒你進行訓練。"
                    },
                }
            },

        };

        // A new array each call; nothing caches it.
        return loadHints;
    }

    /// <summary>
    /// The way to obtain a usable instance, giving it its own catalogue from GetHints.
    /// </summary>
    public static LoadingHint CreateLoadingHint()
    {
        return new LoadingHint()
        {
            loadHints = LoadingHint.GetHints()
        };
    }

    /// <summary>
    /// currentHint is the tip shown before, or null on the first call. Example with nine
    /// categories: the profile-page tip comes up about one draw in nine, while each of the eighteen
    /// game tips comes up about one in 162, since categories are drawn with equal weight whatever
    /// their size.
    /// </summary>
    public HintContext GetHint(HintContext currentHint)
    {
        // The integer overload excludes the upper bound, so this yields 0 to Length - 1 and never
        // an out-of-range index.
        int randomLoadIndex = UnityEngine.Random.Range(0, loadHints.Length);
        // Written before the hint is chosen, so it names the category of the tip this call
        // returns.
        this.currentLoadHintIndex = randomLoadIndex;
        LoadHint loadHint = loadHints[this.currentLoadHintIndex];
        // A category with one tip skips the redraw loop, which could never pick a different tip
        // there.
        if (loadHint.hints.Length > 1)
        {
            HintContext randomHint = loadHint.hints[UnityEngine.Random.Range(0, loadHint.hints.Length)];
            // The comparison is by reference, and the category is chosen first, so the loop can
            // only run when the previous tip's category was drawn again; with at least two tips a
            // different one is eventually drawn.
            while (currentHint != null && currentHint == randomHint)
            {
                randomHint = loadHint.hints[UnityEngine.Random.Range(0, loadHint.hints.Length)];
            }
            return randomHint;
        }
        else
        {
            // The single tip is returned even when it equals currentHint, so this category's tip
            // can appear twice in a row.
            return loadHint.hints[0];
        }
    }

    
}
