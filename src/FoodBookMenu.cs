/*
 * Shows a paged food journal built from the player's eaten-food entries. Page 0 is a cover with
 * milestone progress, the total count and bonus health; later pages lay item icons out in a grid.
 * LoadFoodData turns Data.EatenFoods into DisplayIds, folding artisan goods into one slot per
 * group and collecting their flavour names in ArtisanDetails. It also works out the grid size and
 * page count. Input handlers move CurrentPage and pendingDeleteIndex, and a right-click followed
 * by a left-click on the small X removes entries from Data.EatenFoods and reloads. In each draw
 * pass DrawGridPage records the hovered item, which DrawTooltip then shows and clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Menus;
using StardewValley.TokenizableStrings;

namespace SpicesOfLifeStardew
{
    /// <summary>
    /// Full-screen menu that reads the shared PlayerFoodData and, on a confirmed delete, changes it
    /// directly.
    /// </summary>
    public class FoodBookMenu : IClickableMenu
    {
        private IModHelper Helper;
        private ModConfig Config;
        private PlayerFoodData Data;

        /// <summary>
        /// One entry per grid slot, in first-seen order: either the stored entry string unchanged,
        /// or a clean artisan group key that stands for all of that group's entries.
        /// </summary>
        private List<string> DisplayIds = new List<string>();
        /// <summary>
        /// Maps each artisan group key to its distinct flavour display names, in the order they
        /// were first met.
        /// </summary>
        private Dictionary<string, List<string>> ArtisanDetails = new Dictionary<string, List<string>>();
        private int TotalEatenCount;
        private int CurrentPage = 0; // 0 为封面, >=1 为图鉴分页
        private int TotalPages = 1;
        /// <summary>
        /// Index into DisplayIds of the slot marked for deletion by a right-click, or -1 when none
        /// is marked.
        /// </summary>
        private int pendingDeleteIndex = -1;
        
        // 布局常量
        private int startX;
        /// <summary>
        /// The grid origin and size are set in LoadFoodData from the panel position, so the panel
        /// must be placed before that call.
        /// </summary>
        private int startY;
        private int cellSize = DefaultCellSize;
        private int padding = DefaultPadding;
        private const int DefaultCellSize = 56;
        private const int DefaultPadding = 8;
        private int columns;
        private int rows;
        private int slotsPerPage;

        private Texture2D BackgroundTexture;
        private Texture2D ComponentsTexture;
        private Texture2D LeftComponentsTexture;
        private ClickableTextureComponent? btnPrev;
        private ClickableTextureComponent? btnNext;
        
        /// <summary>
        /// Filled by DrawGridPage while the cursor is over an icon, then read and cleared by
        /// DrawTooltip in the same frame.
        /// </summary>
        private Item? hoverItem = null;
        private string hoverItemId = "";

        public FoodBookMenu(IModHelper helper, ModConfig config, PlayerFoodData data)
        {
            Helper = helper;
            Config = config;
            Data = data;

            // 加载发现页与分页背景与按钮纹理
            try { BackgroundTexture = helper.ModContent.Load<Texture2D>("assets/book_ui_bg.png"); } catch { BackgroundTexture = Game1.mouseCursors; }
            // Each texture falls back to Game1.mouseCursors if loading throws, so the menu still
            // opens without its asset files.
            try { ComponentsTexture = helper.ModContent.Load<Texture2D>("assets/book_components.png"); } catch { ComponentsTexture = Game1.mouseCursors; }
            try { LeftComponentsTexture = helper.ModContent.Load<Texture2D>("assets/book_components1.png"); } catch { LeftComponentsTexture = Game1.mouseCursors; }

            // 计算图鉴整体面板大小（基于 SMAPI 标准视口）
            this.width = 1280;
            this.height = 960;
            
            Vector2 centerPos = Utility.getTopLeftPositionForCenteringOnScreen(this.width, this.height, 0, 0);
            // Position is set before LoadFoodData, because startX and startY are offsets from it.
            this.xPositionOnScreen = (int)centerPos.X;
            this.yPositionOnScreen = (int)centerPos.Y + 20; // 稍微往下偏移防切边
            
            // 加载数据并初始化布局
            LoadFoodData();
            InitializeComponents();
        }

        /// <summary>
        /// Rebuilds the slot list, artisan details, grid layout and page count from
        /// Data.EatenFoods, and clears any pending delete. It runs at construction and again after
        /// every deletion.
        /// </summary>
        private void LoadFoodData()
        {
            TotalEatenCount = 0;
            DisplayIds.Clear();
            ArtisanDetails.Clear();
            pendingDeleteIndex = -1;
            // Matched after GetCleanId, so "(O)348" and "348" fall into the same group; any other
            // qualified ID does not match.
            var artisanKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { 
                "348", "344", "350", "342", 
                "459", "812", "447", "DriedFruit", "dried", "SmokedFish"
            };
            var shownArtisanGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            
            foreach (var entry in Data.EatenFoods)
            {
                // Counts every stored entry, so merged artisan entries still add to the total even
                // though they share one slot.
                TotalEatenCount++;
                // The limit of 2 splits only at the first colon, so a flavour part that holds
                // colons stays whole; for "(O)348:name:A_B", parts[1] is "name:A_B".
                string[] parts = entry.Split(new char[] { ':' }, 2);
                string id = parts[0];
                string cleanId = GetCleanId(id);

                if (artisanKeywords.Contains(cleanId))
                {
                    string groupKey = cleanId;
                    // 加工品合并去重
                    if (!ArtisanDetails.ContainsKey(groupKey))
                    {
                        ArtisanDetails[groupKey] = new List<string>();
                    }

                    string flavorName = Helper.Translation.Get("book.flavor.unknown");
                    if (parts.Length > 1)
                    {
                        string rawKey = parts[1];
                        string flavorKey = rawKey;
                        if (rawKey.StartsWith("name:"))
                        {
                            // Drops the 5-character "name:" prefix and turns underscores into
                            // colons, so "name:A_B" becomes the key "A:B".
                            flavorKey = rawKey.Substring(5).Replace("_", ":");
                        }
                        flavorName = ResolveDisplayName(flavorKey);
                    }
                    else
                    {
                        flavorName = Helper.Translation.Get("book.flavor.normal");
                    }

                    if (!ArtisanDetails[groupKey].Contains(flavorName))
                    {
                        ArtisanDetails[groupKey].Add(flavorName);
                    }

                    if (!shownArtisanGroups.Contains(groupKey))
                    {
                        // A group takes the slot of its first entry; later entries of the group
                        // only add flavours.
                        DisplayIds.Add(groupKey);
                        shownArtisanGroups.Add(groupKey);
                    }
                }
                else
                {
                    DisplayIds.Add(entry);
                }
            }
            
            // 图鉴格子布局适配
            startX = xPositionOnScreen + 240;
            int gridEndX = xPositionOnScreen + width - 120;
            int gridWidth = Math.Max(1, gridEndX - startX);
            // With the 1280x960 panel, the grid is 920 px wide and each cell takes 64 px, giving
            // 14 columns; the 720 px height gives 11 rows, so 154 slots per page.
            columns = Math.Max(1, gridWidth / (cellSize + padding));
            
            startY = yPositionOnScreen + 80; // 调高起始点，容纳大标题
            int gridEndY = yPositionOnScreen + height - 160;
            int gridHeight = Math.Max(1, gridEndY - startY);
            rows = Math.Max(1, gridHeight / (cellSize + padding));
            
            slotsPerPage = Math.Max(1, columns * rows);
            
            // 总页数 = 1(封面) + 图鉴总页数
            int contentPages = (int)Math.Ceiling((double)DisplayIds.Count / slotsPerPage);
            // An empty list still gets one grid page, so with 0 entries TotalPages is 2; with 200
            // entries it is 1 + ceil(200/154) = 3.
            if (contentPages == 0) contentPages = 1;
            TotalPages = 1 + contentPages;
            
            // 初始边界锁定
            if (CurrentPage < 0) CurrentPage = 0;
            // Keeps the current page in range after a deletion shrinks the page count.
            if (CurrentPage > TotalPages - 1) CurrentPage = TotalPages - 1;
        }

        /// <summary>
        /// Right-click marks a grid slot for deletion, or unmarks it if it is already marked.
        /// Marking another slot moves the mark. Slots past the end of DisplayIds are ignored.
        /// </summary>
        public override void receiveRightClick(int x, int y, bool playSound = true)
        {
            if (CurrentPage == 0) return; // 封面不可右键

            // Rounded down, so a click just left of or above the grid gives -1 and is ignored.
            int col = (int)Math.Floor((x - startX) / (double)(cellSize + padding));
            int row = (int)Math.Floor((y - startY) / (double)(cellSize + padding));
            
            if (col >= 0 && col < columns && row >= 0 && row < rows)
            {
                int contentCurrentPage = CurrentPage - 1;
                int localSlot = row * columns + col;
                // Page 1 is the first grid page, so on CurrentPage 2 the cell at row 1, column 3
                // is local slot 1*14+3 = 17 and global index 154+17 = 171.
                int globalIndex = contentCurrentPage * slotsPerPage + localSlot;
                if (globalIndex >= 0 && globalIndex < DisplayIds.Count)
                {
                    if (pendingDeleteIndex == globalIndex)
                    {
                        pendingDeleteIndex = -1;
                        Game1.playSound("bigDeSelect");
                    }
                    else
                    {
                        pendingDeleteIndex = globalIndex;
                        Game1.playSound("shwip");
                    }
                }
            }
        }

        /// <summary>
        /// Turns a stored key into a display name in up to three steps: an item lookup for ID-like
        /// keys, then an exact object-name match with underscores as spaces, then the same match
        /// after removing a known product suffix. If all of these fail, the spaced key itself is
        /// returned.
        /// </summary>
        private string ResolveDisplayName(string rawKey)
        {
            // 优先使用 ItemRegistry (支持 Mod 物品)
            if (rawKey.Contains(".") || rawKey.Contains(":") || int.TryParse(rawKey, out _) || rawKey.StartsWith("("))
            {
                try
                {
                    // Unqualified keys are treated as object IDs by adding the "(O)" qualifier.
                    string itemId = rawKey.StartsWith("(") ? rawKey : "(O)" + rawKey;
                    // The last argument lets unknown IDs give null instead of an error item; the
                    // name check below covers the case where an error item is still returned.
                    var item = ItemRegistry.Create(itemId, 1, 0, true);
                    if (item != null && !item.Name.Equals("Error Item", StringComparison.OrdinalIgnoreCase))
                    {
                        return item.DisplayName;
                    }
                }
                catch { }
            }

            // 如果是文字化字符 (保留用作加工品兜底)
            string searchName = rawKey.Replace("_", " ");
            
            // 按名称查找 objectData
            foreach(var kvp in Game1.objectData)
            {
                if (string.Equals(kvp.Value.Name, searchName, StringComparison.OrdinalIgnoreCase))
                {
                    // Display names in object data can hold tokens, so they are parsed before
                    // being shown.
                    return TokenParser.ParseText(kvp.Value.DisplayName);
                }
            }
            
            // 智能剥离加工词缀
            string[] suffixes = { " Wine", " Jelly", " Pickles", " Juice", " Honey", " Roe", " Aged Roe" };
            foreach (var suffix in suffixes)
            {
                if (searchName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    // For example, "Blueberry Wine" ends with " Wine" and is looked up as
                    // "Blueberry", so the base item's localized name is returned.
                    string baseName = searchName.Substring(0, searchName.Length - suffix.Length).Trim();
                    foreach(var kvp in Game1.objectData)
                    {
                        if (string.Equals(kvp.Value.Name, baseName, StringComparison.OrdinalIgnoreCase))
                        {
                            return TokenParser.ParseText(kvp.Value.DisplayName);
                        }
                    }
                }
            }

            return searchName;
        }
        
        private bool HasNonAscii(string str)
        {
            foreach (char c in str)
            {
                if (c > 127) return true;
            }
            return false;
        }
        
        /// <summary>
        /// Only the "(O)" qualifier is removed; other qualified IDs come back unchanged, and null
        /// or empty gives "".
        /// </summary>
        private string GetCleanId(string id)
        {
            if (string.IsNullOrEmpty(id)) return "";
            if (id.StartsWith("(O)")) return id.Substring(3);
            return id;
        }

        private void InitializeComponents()
        {
            // 直接定义面板右上角的窄长高质量关闭按钮
            this.upperRightCloseButton = new ClickableTextureComponent(
                new Rectangle(xPositionOnScreen + width - 68, yPositionOnScreen + 36, 48, 48),
                Game1.mouseCursors, new Rectangle(337, 494, 12, 12), 4f);

            // 将分页按钮定位在面板底侧（贴图热区尺寸 80x64，透明占位匹配）
            int btnW = 80;
            int btnH = 64;
            int btnY = yPositionOnScreen + height - 160;
            
            // The 20x16 source frame at scale 4 fills the 80x64 hit box. Frame X 0 is the normal
            // look and X 20 the pressed look, switched by the click handlers. The IDs link the two
            // buttons for controller navigation.
            this.btnPrev = new ClickableTextureComponent(
                new Rectangle(xPositionOnScreen + 100, btnY, btnW, btnH),
                LeftComponentsTexture, new Rectangle(0, 0, 20, 16), 4f)
            { myID = 101, rightNeighborID = 102 };

            this.btnNext = new ClickableTextureComponent(
                new Rectangle(xPositionOnScreen + width - 100 - btnW, btnY, btnW, btnH),
                ComponentsTexture, new Rectangle(0, 0, 20, 16), 4f)
            { myID = 102, leftNeighborID = 101 };
        }

        /// <summary>
        /// Checks run in a fixed order: close, previous page, next page, then delete confirmation.
        /// Each one that handles the click returns, so one click does one thing. With nothing
        /// marked for deletion, a click on the grid does nothing.
        /// </summary>
        public override void receiveLeftClick(int x, int y, bool playSound = true)
        {
            if (this.upperRightCloseButton.containsPoint(x, y))
            {
                this.exitThisMenu(playSound);
                return;
            }

            // 处理上一页 (>= 1)
            if (CurrentPage > 0 && this.btnPrev!.containsPoint(x, y))
            {
                CurrentPage--;
                pendingDeleteIndex = -1;
                Game1.playSound("shwip");
                btnPrev.sourceRect.X = 20; // 按下微颤反馈
                return;
            }

            // 处理下一页 (TotalPages - 1)
            if (CurrentPage < TotalPages - 1 && this.btnNext!.containsPoint(x, y))
            {
                CurrentPage++;
                pendingDeleteIndex = -1;
                Game1.playSound("shwip");
                btnNext.sourceRect.X = 20; // 按下微颤反馈
                return;
            }

            // 确认删除
            if (CurrentPage > 0 && pendingDeleteIndex != -1)
            {
                int contentCurrentPage = CurrentPage - 1;
                int localSlot = pendingDeleteIndex - contentCurrentPage * slotsPerPage;
                if (localSlot >= 0 && localSlot < slotsPerPage)
                {
                    int col = localSlot % columns;
                    int row = localSlot / columns;
                    int cx = startX + col * (cellSize + padding);
                    int cy = startY + row * (cellSize + padding);
                    // Must match the X marker rectangle drawn in draw, a 12 px sprite at scale 3
                    // placed over the cell's top-right corner; change both together.
                    Rectangle deleteBtnRect = new Rectangle(cx + cellSize - 20, cy - 10, 12 * 3, 12 * 3);
                    
                    if (deleteBtnRect.Contains(x, y))
                    {
                        if (pendingDeleteIndex < DisplayIds.Count)
                        {
                            string idToRemove = DisplayIds[pendingDeleteIndex];
                            Game1.playSound("trashcan");
                            // Artisan slots hold a clean group key, not the stored entry, so an
                            // exact removal can fail or take only the unflavoured entry. A group
                            // then loses every entry whose id reduces to that key.
                            bool removed = Data.EatenFoods.Remove(idToRemove);
                            if (!removed || ArtisanDetails.ContainsKey(idToRemove))
                            {
                                Data.EatenFoods.RemoveWhere(id => GetCleanId(id.Split(':')[0]) == idToRemove);
                            }
                            // Reloading recomputes DisplayIds and page count and resets
                            // pendingDeleteIndex, so the indices on screen stay in step with the
                            // data.
                            LoadFoodData();
                        }
                    }
                    else
                    {
                        // A left-click anywhere other than the X cancels the mark without
                        // deleting.
                        pendingDeleteIndex = -1;
                        Game1.playSound("smallSelect");
                    }
                }
                return;
            }
        }
        /// <summary>
        /// While the button is held over an active nav button, it shows its pressed frame;
        /// releaseLeftClick sets both back.
        /// </summary>
        public override void leftClickHeld(int x, int y)
        {
            if (CurrentPage > 0 && btnPrev != null && btnPrev.containsPoint(x, y))
            {
                btnPrev.sourceRect.X = 20;
            }
            if (CurrentPage < TotalPages - 1 && btnNext != null && btnNext.containsPoint(x, y))
            {
                btnNext.sourceRect.X = 20;
            }
        }

        public override void releaseLeftClick(int x, int y)
        {
            if (btnPrev != null) btnPrev.sourceRect.X = 0;
            if (btnNext != null) btnNext.sourceRect.X = 0;
        }

        public override void performHoverAction(int x, int y)
        {
            upperRightCloseButton.tryHover(x, y, 0.1f);
            btnPrev?.tryHover(x, y, 0.1f);
            btnNext?.tryHover(x, y, 0.1f);
        }

        /// <summary>
        /// Layers are drawn in order: dimmed screen, panel background, page content, close and nav
        /// buttons, delete marker, cursor, tooltip. Later layers appear on top.
        /// </summary>
        public override void draw(SpriteBatch b)
        {
            b.Draw(Game1.fadeToBlackRect, Game1.graphics.GraphicsDevice.Viewport.Bounds, Color.Black * 0.5f);
            b.Draw(BackgroundTexture, new Rectangle(xPositionOnScreen, yPositionOnScreen, width, height), Color.White);

            if (CurrentPage == 0)
            {
                DrawOverviewPage(b);
            }
            else
            {
                DrawGridPage(b);
            }
            
            upperRightCloseButton.draw(b);

            // 绘制纯粹美食图鉴的分页按钮 (2..Total)
            if (CurrentPage > 0 && btnPrev != null)
            {
                btnPrev.draw(b);
            }
            if (CurrentPage < TotalPages - 1 && btnNext != null)
            {
                btnNext.draw(b);
            }

            // Draws the X only when the marked index falls on the shown page.
            if (CurrentPage > 0 && pendingDeleteIndex != -1)
            {
                int contentCurrentPage = CurrentPage - 1;
                int localSlot = pendingDeleteIndex - contentCurrentPage * slotsPerPage;
                if (localSlot >= 0 && localSlot < slotsPerPage)
                {
                    int col = localSlot % columns;
                    int row = localSlot / columns;
                    int cx = startX + col * (cellSize + padding);
                    int cy = startY + row * (cellSize + padding);
                    b.Draw(Game1.mouseCursors,
                        new Vector2(cx + cellSize - 20, cy - 10),
                        new Rectangle(337, 494, 12, 12),
                        Color.White, 0f, Vector2.Zero, 3f, SpriteEffects.None, 1f);
                }
            }

            drawMouse(b);
            // No tooltip is shown while a slot is marked, so it cannot hide the X.
            if (pendingDeleteIndex == -1)
            {
                DrawTooltip(b);
            }
        }

        /// <summary>
        /// Draws the cover: title, a bar showing progress inside the current milestone, the total
        /// count of eaten entries and the bonus health taken from Data.
        /// </summary>
        private void DrawOverviewPage(SpriteBatch b)
        {
            int centerX = xPositionOnScreen + width / 2;
            int curY = yPositionOnScreen + 250; // 再次往下压，使得整页纵向排版更加宽松舒适

            // 大标题
            string title = Helper.Translation.Get("book.title");
            Vector2 titleMeasure = Game1.dialogueFont.MeasureString(title);
            DrawShadowText(b, title, Game1.dialogueFont, new Vector2(centerX - titleMeasure.X / 2f, curY), Game1.textColor, 1.4f);
            
            DrawSeparator(b, curY + 60);

            // 等级进度条
            int barWidth = 400;
            int barHeight = 24;
            int barX = centerX - barWidth / 2;
            int barY = curY + 120;
            
            // 底板
            b.Draw(Game1.staminaRect, new Rectangle(barX, barY, barWidth, barHeight), Color.LightGray);
            
            // At least 1, so a config value of 0 or less cannot cause a division by zero.
            int perMilestone = Math.Max(1, Config.FoodsPerMilestone);
            // For example, 23 entries with 10 per milestone gives 3 / 10 and a fill of 400 * 0.3 =
            // 120 px. An exact multiple such as 30 shows 0 and no fill.
            int progress = TotalEatenCount % perMilestone;
            float pct = (float)progress / perMilestone;
            
            // 翠绿填充
            if (pct > 0f)
            {
                b.Draw(Game1.staminaRect, new Rectangle(barX, barY, (int)(barWidth * pct), barHeight), Color.ForestGreen);
            }
            
            // 边框
            b.Draw(Game1.staminaRect, new Rectangle(barX, barY, barWidth, 2), Color.Black);
            b.Draw(Game1.staminaRect, new Rectangle(barX, barY + barHeight, barWidth, 2), Color.Black);
            b.Draw(Game1.staminaRect, new Rectangle(barX, barY, 2, barHeight), Color.Black);
            b.Draw(Game1.staminaRect, new Rectangle(barX + barWidth, barY, 2, barHeight), Color.Black);
            
            // 红心图标 (浮动在进度条的右端)
            int heartX = barX + barWidth - 14;
            // The heart icon is built from three plain rectangles: a brown stem and two red
            // blocks, set just over the bar's right end.
            int heartY = barY - 14;
            b.Draw(Game1.staminaRect, new Rectangle(heartX, heartY, 3, 20), new Color(90, 54, 30)); // 棕色心柄
            b.Draw(Game1.staminaRect, new Rectangle(heartX + 3, heartY + 2, 18, 12), Color.Red);
            b.Draw(Game1.staminaRect, new Rectangle(heartX + 21, heartY + 12, 8, 3), Color.Red);
            
            string progStr = $"{progress} / {perMilestone}";
            Vector2 progMeasure = Game1.smallFont.MeasureString(progStr);
            DrawShadowText(b, progStr, Game1.smallFont, new Vector2(centerX - progMeasure.X / 2f, barY + 30), Game1.textColor, 1.15f);

            DrawSeparator(b, barY + 80);
            
            // 累计发现统计
            try
            {
                // Creation failures are ignored, so the total still draws without the icon.
                Item galleryIcon = ItemRegistry.Create("(O)Carrot");
                galleryIcon.drawInMenu(b, new Vector2(centerX - 160, curY + 235), 1f);
            }
            catch { }
            
            string totalText = Helper.Translation.Get("book.total_tasted", new { count = TotalEatenCount });
            DrawShadowText(b, totalText, Game1.dialogueFont, new Vector2(centerX - 60, curY + 250), Game1.textColor, 1.15f);
            
            DrawSeparator(b, curY + 320);

            // 额外生命上限奖励进度 (与进度条垂直间距同步拉长，宽松美观！)
            b.Draw(Game1.mouseCursors, new Vector2(centerX - 150, curY + 340),
                new Rectangle(211, 428, 7, 6), Color.White, 0f, Vector2.Zero, 5f, SpriteEffects.None, 0.89f);
            
            string hpText = Helper.Translation.Get("book.hp_bonus", new { hp = Data.BonusHealth });
            DrawShadowText(b, hpText, Game1.dialogueFont, new Vector2(centerX - 60, curY + 345), Game1.textColor, 1.05f);
            
            // 封面页码
            Utility.drawTextWithShadow(b, "1", Game1.smallFont, new Vector2(centerX, yPositionOnScreen + height - 60), Game1.textColor);
        }

        /// <summary>
        /// Draws the icons for the slice of DisplayIds on the current page, row by row. It also
        /// records the item under the cursor for DrawTooltip.
        /// </summary>
        private void DrawGridPage(SpriteBatch b)
        {
            CurrentPage = Math.Max(0, Math.Min(CurrentPage, TotalPages - 1));
            
            float itemScale = 0.95f; 
            int contentCurrentPage = CurrentPage - 1;
            // Only called when CurrentPage is above 0; this guard keeps the index from going
            // negative.
            if (contentCurrentPage < 0) contentCurrentPage = 0;
            
            int startIndex = contentCurrentPage * slotsPerPage;
            int endIndex = Math.Min(startIndex + slotsPerPage, DisplayIds.Count);
            
            for (int i = startIndex; i < endIndex; i++)
            {
                int localSlot = i - startIndex;
                int col = localSlot % columns;
                int row = localSlot / columns;
                
                int cx = startX + col * (cellSize + padding);
                int cy = startY + row * (cellSize + padding);
                
                string rawId = DisplayIds[i];
                Item? item = null;
                try
                {
                    // 增强型 ID 解析：剥离 QualityFlavor 进行图标实例化
                    string iconId = rawId;
                    // These two group keys get fixed item IDs for their icons; all other keys are
                    // parsed below.
                    if (rawId == "dried") { try { item = ItemRegistry.Create("(O)613"); } catch { item = null; } }
                    else if (rawId == "SmokedFish") { try { item = ItemRegistry.Create("(O)SmokedFish"); } catch { item = null; } }

                    if (item == null)
                    {
                        int jsonPartIdx = rawId.IndexOf(':');
                        if (jsonPartIdx >= 0)
                        {
                            // Drops any flavour part after the first colon, so only the item ID is
                            // used to build the icon.
                            iconId = rawId.Substring(0, jsonPartIdx);
                        }
                        // A bare numeric ID gets the "(O)" qualifier; anything else is passed to
                        // ItemRegistry as it is.
                        if (!iconId.Contains("(") && int.TryParse(GetCleanId(iconId), out _))
                        {
                            item = ItemRegistry.Create("(O)" + GetCleanId(iconId));
                        }
                        else
                        {
                            item = ItemRegistry.Create(iconId);
                        }
                    }
                }
                catch 
                {
                }

                // If icon creation threw or gave null, the cell stays empty and cannot be hovered,
                // but it still counts as a slot.
                if (item != null)
                {
                    item.drawInMenu(b, new Vector2(cx, cy), itemScale);
                    
                    Rectangle rect = new Rectangle(cx, cy, cellSize, cellSize);
                    if (rect.Contains(Game1.getMouseX(), Game1.getMouseY()))
                    {
                        hoverItem = item;
                        // The clean group key is stored so DrawTooltip can match it against
                        // ArtisanDetails.
                        hoverItemId = GetCleanId(rawId.Split(':')[0]);
                    }
                }
            }

            // 页码
            int centerX = xPositionOnScreen + width / 2;
            // Shows CurrentPage + 1 because the cover is shown as page 1.
            string pageText = $"{CurrentPage + 1}";
            Utility.drawTextWithShadow(b, pageText, Game1.smallFont, new Vector2(centerX, yPositionOnScreen + height - 60), Game1.textColor);
        }

        /// <summary>
        /// For an artisan group, the title gets the distinct flavour count and the body lists up to
        /// 12 flavours, followed by a "more" line. Other items show their description. After
        /// drawing, the hover state is cleared, so the tooltip disappears as soon as no icon
        /// records a hover in the next frame.
        /// </summary>
        private void DrawTooltip(SpriteBatch b)
        {
            if (hoverItem == null) return;
            
            string tooltipText = "";
            string titleText = hoverItem.DisplayName;

            if (ArtisanDetails.ContainsKey(hoverItemId) || (hoverItemId == "dried" && ArtisanDetails.ContainsKey("dried")))
            {
                string groupKey = ArtisanDetails.ContainsKey(hoverItemId) ? hoverItemId : "dried";
                var flavors = ArtisanDetails[groupKey];
                int uniqueCount = flavors.Count;

                titleText += Helper.Translation.Get("book.tooltip.tasted_count", new { count = uniqueCount });
                
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Helper.Translation.Get("book.tooltip.details"));
                for (int i = 0; i < flavors.Count; i++)
                {
                    if (i >= 12)
                    {
                        sb.AppendLine(Helper.Translation.Get("book.tooltip.more"));
                        break;
                    }
                    sb.AppendLine($"- {flavors[i]}");
                }
                tooltipText = sb.ToString();
            }
            else 
            {
                try
                {
                    if (hoverItem is StardewValley.Object obj)
                    {
                        tooltipText = obj.getDescription() ?? "";
                    }
                    else
                    {
                        // Non-Object items are checked by reflection for a public getDescription
                        // method; any exception leaves the text empty.
                        var method = hoverItem.GetType().GetMethod("getDescription");
                        if (method != null)
                        {
                            object res = method.Invoke(hoverItem, null);
                            tooltipText = res as string ?? "";
                        }
                    }
                }
                catch
                {
                    tooltipText = "";
                }
            }

            IClickableMenu.drawToolTip(b, tooltipText, titleText, hoverItem);
            
            // 重置 Tooltip 数据
            hoverItem = null;
            hoverItemId = "";
        }

        /// <summary>
        /// A 2 px half-transparent brown line across the panel, inset 60 px on each side.
        /// </summary>
        private void DrawSeparator(SpriteBatch b, int y)
        {
            int left = xPositionOnScreen + 60;
            int right = xPositionOnScreen + width - 60;
            b.Draw(Game1.staminaRect, new Rectangle(left, y, right - left, 2), new Color(139, 69, 19) * 0.5f);
        }

        /// <summary>
        /// Draws three shadow copies offset right, down and diagonally by 2 px times the scale,
        /// then the text on top in the given colour.
        /// </summary>
        private void DrawShadowText(SpriteBatch b, string text, SpriteFont font, Vector2 position, Color color, float scale = 1f)
        {
            b.DrawString(font, text, position + new Vector2(2f * scale, 2f * scale), Game1.textShadowColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            b.DrawString(font, text, position + new Vector2(0f * scale, 2f * scale), Game1.textShadowColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            b.DrawString(font, text, position + new Vector2(2f * scale, 0f * scale), Game1.textShadowColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            b.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
