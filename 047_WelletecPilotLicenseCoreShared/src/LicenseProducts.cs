/*
 * Provides a hard-coded catalog of licensable products. Each entry has an integer id, right
 * holder, name, description and license type, and some list DependsOn ids that point at other
 * entries in the same catalog. The List getter builds a fresh list on every read, always in the
 * fixed order below, so callers can change what they get without affecting later reads.
 * GetProductName resolves an id against that catalog for display.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.LicenseCoreShared
{
	public static class LicenseProducts
	{
		/// <summary>
		/// Each get allocates every entry again, so reading the property in a loop repeats all of
		/// that allocation.
		/// </summary>
		public static List<LicenseProduct> List
		{
			get
			{
				var licenseProducts = new List<LicenseProduct>();
				// Id 90 sets no DependsOn but is the dependency target of ids 91, 92, 111 and 116,
				// so it is the root of every dependency in the catalog.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 90,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-BIM",
					Description = "Клиентское приложение \"Pilot-BIM\"",
					LicenseType = LicenseType.Pilot
				});
				// DependsOn holds ids of other entries in this list; here id 91 points at 90, the
				// first entry.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 91,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-BIM Server",
					Description = "Pilot-BIM Server",
					LicenseType = LicenseType.Pilot,
					DependsOn = new[] {90}
				});
				// Id 92 has the same single dependency on 90 as id 91.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 92,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "CAD Farm",
					Description = "CAD Farm",
					LicenseType = LicenseType.Pilot,
					DependsOn = new[] {90}
				});
				// Ids 100, 101, 102 and 103 set no DependsOn. Id 103 is still the first dependency
				// of ids 116 and 111.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 100,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-ICE",
					Description = "Клиентское приложение \"Pilot-ICE\"",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 101,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-ECM",
					Description = "Клиентское приложение \"Pilot-ECM\"",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 102,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "3D-Storage",
					Description = "Клиентское приложение \"3D-Storage\"",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 103,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-ICE Enterprise",
					Description = "Клиентское приложение \"Pilot-ICE Enterprise\"",
					LicenseType = LicenseType.Pilot
				});
				// Entries are not added in ascending id order: 115 and 116 come before 111 here.
				// List order is therefore insertion order, and lookups must search by Id rather
				// than by position.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 115,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-ComponentKitConnection",
					Description = "Подключение к Pilot-Server для сервисов, использующих \"Pilot-ComponentKit\"",
					LicenseType = LicenseType.Pilot
				});
				// Id 116 names two dependencies, 103 then 90, and any code reading DependsOn sees
				// them in that order.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 116,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-Sign-Server",
					Description = "Сервис усовершенствования электронной подписи для системы Pilot",
					LicenseType = LicenseType.Pilot,
					DependsOn = new[] {103, 90}
				});
				// Id 111 comes after 116 although its id is lower, and it has the same two
				// dependencies, 103 and 90.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 111,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "Pilot-SearchServer",
					Description = "Сервер полнотекстового и геометрического поиска для системы Pilot",
					LicenseType = LicenseType.Pilot,
					DependsOn = new[] {103, 90}
				});
				// Ids 106, 107 and 109 share a LicenseType member that differs from the one most
				// entries use, which groups them under their own type value.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 106,
					RightHolder = "ООО \"SELTERIA-Бизнес Решения\"",
					Name = "8D",
					Description = "Система \"8D\"",
					LicenseType = LicenseType._8D
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 107,
					RightHolder = "ООО \"SELTERIA-Бизнес Решения\"",
					Name = "8D Prof",
					Description = "Система \"8D Prof\"",
					LicenseType = LicenseType._8D
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 109,
					RightHolder = "ООО \"SELTERIA-Бизнес Решения\"",
					Name = "8D. Управление качеством v4",
					Description = "Система \"8D. Управление качеством v4\"",
					LicenseType = LicenseType._8D
				});
				// Id 112 returns to the common license type and sets no DependsOn.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 112,
					RightHolder = "ООО \"Региональный Центр \"SELTERIA-Волга\"",
					Name = "Pilot-FLY",
					Description = "Мобильный клиент \"Pilot-FLY\"",
					LicenseType = LicenseType.Pilot
				});
				// The 600-range ids start here. Each of them uses the common license type and sets
				// no DependsOn; only the right holder, name and description vary.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 600,
					RightHolder = "ООО \"Norravex Групп\"",
					Name = "Elvedex Project Manager",
					Description = "Модуль расширения \"RPM\"",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 601,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Архив",
					Description =
						"Модуль расширения \"Архив\". Переводит проект или его части в архив, выдает документацию из архива на доработку",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 602,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Создание РИ",
					Description = "Модуль расширения \"Создание РИ\". Является второй частью модуля \"Архив\", которое формирует РИ на архивные документы",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 605,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Интеграция с AutoCAD",
					Description =
						"Модуль расширения \"Интеграция с AutoCAD\". Позволяет размещать на Storage выбранный файл AutoCAD, публиковать из него листы и размещать в обозревателе, автоматически заполняя атрибуты документов данными из основной надписи файла",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 606,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Копирование структуры проекта на Storage",
					Description =
						"Модуль расширения \"Копирование структуры проекта на Storage\". Позволяет создавать копию структуры на Storage при создании структуры проекта в обозревателе. Автоматическое создание в проекте умных папок и других присутствующих всегда объекто.",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 607,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Интеграция с КОМПАС-График",
					Description =
						"Модуль расширения \"Интеграция с КОМПАС-График\". Автоматизированное заполнение основных надписей для выбранных файлов данными из обозревателя проекта, публикует из выбранного файла листы и размещает в обозревателе, автоматически заполняя атрибуты документов данными из основной надписи файла.",
					LicenseType = LicenseType.Pilot
				});
				// Id 609 is added before 608, another place where list order departs from id
				// order.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 609,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Модуль Экспорт документов XPS в формат PDF",
					Description =
						"Модуль расширения \"Экспорт в PDF\". Добавляет команду \"Отправить\" - \"На диск в pdf\". По данной команде документ экспортируется в указанную папку и конвертируется в PDF",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 608,
					RightHolder = "ООО \"Norravex Групп\"",
					Name = "Elvedex Project Manager Enterprise",
					Description = "Модуль расширения \"RPM Enterprise\"",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 612,
					RightHolder = "ООО \"Norravex Групп\"",
					Name = "Elvedex Project Manager Task Execution",
					Description =
						"Модуль расширения \"RPM Task Execution\". Позволяет исполнителю заносить трудозатрататы по выполненной работе.",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 613,
					RightHolder = "ООО \"SELTERIA-Системы Проектирования\"",
					Name = "PDF2XPS. Модуль Экспорт документов PDF в формат XPS",
					Description =
						"Модуль расширения \"PDF2XPS\". Позволяет конвертировать файлы из PDF в XPS при добавлении в Pilot. Конвертация осуществляется автоматически при добавлении PDF в папку автоиморта или через карточку документа",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 614,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Отправка уведомлений на почту",
					Description =
						"Модуль расширения \"Отправка уведомлений на почту\". Модуль дублирует все изменения по заданиям на почту.",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 615,
					RightHolder = "ООО \"SELTERIA-Урал\"",
					Name = "Публикация листов из Revit",
					Description =
						"Модуль расширения \"Публикация листов из Revit\". Модуль позволяет публиковать листы и семейства из Revit в Обозреватель документов Pilot-ICE.",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 616,
					RightHolder = "ООО \"Сигма Модули\"",
					Name = "Интеграция с NanoCAD СПДС",
					Description =
						"Модуль расширения \"Интеграция с NanoCAD СПДС\". Автоматизированное заполнение основных надписей для выбранных файлов данными из обозревателя проекта, публикует из выбранного файла листы и размещает в обозревателе, автоматически заполняя атрибуты документов данными из основной надписи файла.",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 617,
					RightHolder = "ООО \"BRANOLIA\"",
					Name = "Модуль Печать из Revit в Pilot (Revit Extension)",
					Description =
						"Автоматизация печати из Autodesk Revit в продукты линейки Pilot ",
					LicenseType = LicenseType.Pilot
				});
				licenseProducts.Add(new LicenseProduct
				{
					Id = 618,
					RightHolder = "ООО \"SELTERIA-ЦР\"",
					Name = "Проверка документов по QR-коду",
					Description =
						"Модуль расширения для проверки документов по QR-коду",
					LicenseType = LicenseType.Pilot
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id = 619,
					RightHolder = "ООО \"BELNENOR\"",
					Name = "Отправка уведомлений в мессенджеры",
					Description =
						"Модуль отправки уведомлений в мессенджеры. Модуль позволяет пользователям получать уведомления о событиях Pilot-ICE в мессенджеры",
					LicenseType = LicenseType.Pilot
				});

				// Ids 104, 105, 108, 110, 113 and 114 each map to their own LicenseType member,
				// used by no other entry, so the license type alone identifies one of these
				// products.
				licenseProducts.Add(new LicenseProduct
				{
					Id      = 104,
					RightHolder = "ООО \"Calnozo Софтвэа\"",
					Name        = "Solledor Architecture",
					Description = "Система \"Solledor Architecture\"",
					LicenseType = LicenseType.SolledorArchitecture
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id      = 105,
					RightHolder = "ООО \"Calnozo Софтвэа\"",
					Name        = "Solledor Structure",
					Description = "Система \"Solledor Structure\"",
					LicenseType = LicenseType.SolledorStructure
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id      = 108,
					RightHolder = "ООО \"Calnozo Софтвэа\"",
					Name        = "Solledor MEP",
					Description = "Система \"Solledor MEP\"",
					LicenseType = LicenseType.SolledorMep
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id      = 110,
					RightHolder = "ООО \"Calnozo Софтвэа\"",
					Name        = "Solledor",
					Description = "Система \"Solledor\"",
					LicenseType = LicenseType.Solledor
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id      = 113,
					RightHolder = "ООО \"Calnozo Софтвэа\"",
					Name        = "Solledor Standard",
					Description = "Система \"Solledor Standard\"",
					LicenseType = LicenseType.SolledorStandard
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id = 114,
					RightHolder = "ООО \"Calnozo Софтвэа\"",
					Name = "Solledor Professional",
					Description = "Система \"Solledor Professional\"",
					LicenseType = LicenseType.SolledorProfessional
				});

				// After that block the 600-range ids resume, running from 620 to 626.
				licenseProducts.Add(new LicenseProduct
				{
					Id = 620,
					RightHolder = "ООО \"BELNENOR\"",
					Name = "Модуль планирования TASQ",
					Description = "Модуль планирования TASQ",
					LicenseType = LicenseType.Pilot
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id          = 621,
					RightHolder = "ООО «WELLERIX ПРОДЖЕКТ ГРУП»",
					Name        = "Master Deliverable Register (MDR)",
					Description = "MDR и управление технической документацией в капитальном строительстве",
					LicenseType = LicenseType.Pilot
				});

				// The empty parentheses in this object creation make no difference; it builds the
				// entry exactly like the forms without them.
				licenseProducts.Add(new LicenseProduct()
				{
					Id = 622,
					RightHolder = "ООО \"BELNENOR\"",
					Name = "ПЗ.XML из Pilot",
					Description = " Модуль формирования пояснительной записки в Pilot и выгрузки в xml в соответствии со схемой Минстроя",
					LicenseType = LicenseType.Pilot
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id          = 623,
					RightHolder = "ООО «WELLERIX ПРОДЖЕКТ ГРУП»",
					Name        = "Управление Фактическими Трудозатратами",
					Description = "Автоматизация процесса планирования, сбора и учёта фактических трудозатрат сотрудников, возникающих при работе над задачами, документами и проектами.",
					LicenseType = LicenseType.Pilot
				});

				licenseProducts.Add(new LicenseProduct()
				{
					Id = 624,
					RightHolder = "ООО \"BELNENOR\"",
					Name = "Модуль отображения заданий",
					Description = "Модуль отображения заданий",
					LicenseType = LicenseType.Pilot
				});

				// The verbatim @ prefix changes nothing here, since the string contains no
				// backslashes or escaped quotes.
				licenseProducts.Add(new LicenseProduct
				{
					Id          = 625,
					RightHolder = "ООО \"WELLERIX Проджект Груп\"",
					Name        = "СтройКонтроль",
					Description = @"Автоматизация процесса строительного контроля посредством чек-листов, фото- и видеофиксации процесса строительства с помощью мобильного приложения",
					LicenseType = LicenseType.Pilot
				});

				licenseProducts.Add(new LicenseProduct
				{
					Id          = 626,
					RightHolder = "ООО \"WELLERIX Проджект Груп\"",
					Name        = @"MDR и ИТДО (desktop+web)",
					Description = "Модуль содержит преднастроенную схему данных для web-редакции системы Pilot-ICE / Pilot-BIM, а также инструменты для работы с технической документацией, справочниками, листами комментирования (CRS), трансмитталами (TRM) и единым реестром технической документации по проекту (MDR).",
					LicenseType = LicenseType.Pilot
				});

				// The returned list is held by no one else, so the caller owns it.
				return licenseProducts;
			}
		}

		/// <summary>
		/// Filters a freshly built catalog by Id, and because the ids are unique at most one entry
		/// matches. For example, 91 returns that entry's Name, while 95, which no entry uses,
		/// returns "Unknown product".
		/// </summary>
		public static string GetProductName(int id)
		{
			// List is read once here. Where is lazy, so Any and First each walk that one list
			// again, stopping at the first match.
			var licenseProducts = List.Where(p => p.Id == id);
			if (licenseProducts.Any())
				return licenseProducts.First().Name;

			return "Unknown product";
		}
	}
}
