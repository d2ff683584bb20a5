/*
 * Defines the numeric status codes and the small option enums shared by the database layer.
 * RT_CODE gives each outcome an explicit integer, and RetCodeDef re-exposes some of them as int
 * constants so a result can carry a plain int RetCode. The remaining enums name command progress
 * states, comparison operators, sort direction and how conditions are joined.
 */
using System;

namespace WCSQLDB
{
    /// <summary>
    /// Every member has an explicit value, so reordering members does not change the integers that
    /// results carry as RetCode; adding a code means choosing a new unused number.
    /// </summary>
    public enum RT_CODE
    {
          RTC_SUCCESS = 0			//成功
        , RTC_FAIL = 1			//失败
        , RTC_FILE_IS_EXIST = 2		//文件已存在
        , RTC_FILE_IS_NOT_EXIST = 3	//文件不存在
        , RTC_FILE_READ_ONLY = 4	//文件为只读文件
        , RTC_DB_CONNECTION_ERROR = 5//数据库连接错误
        , RTC_PARENT_NOT_EXIST = 6	//父亲节点不存在
        , RTC_READ_ONLY = 7		//节点为只读
        , RTC_NO_ROOT = 8			//未找到Root
        , RTC_LABEL_DUPLICATED = 9	//Label重复
        , RTC_MEMORY_ERROR = 10	//内存分配错误
        , RTC_CREATE_TABLE_ERROR = 11	//创建Table出错
        , RTC_CATEGORY_IS_EXIST = 12	//CATEGORY已经存在
        , RTC_CATEGORY_IS_NOT_EXIST = 13//CATEGORY不存在
        , RTC_CATEGORY_IS_READ_ONLY = 14//CATEGORY为ReadOnly
        , RTC_CONTACT_IS_NOT_EXIST = 15	//CONTACT不存在
        , RTC_MEMORY_CACHE_ERROR = 16	//Cache中无对应信息
        , RTC_DB_INITIAL_FAILED = 17	//数据库初始化失败
        , RTC_CARD_INVALID = 18	//名片数据无效
        , RTC_LABELCATEGORY_NO_INIT = 19		// 未初始化Label或Category模块
        , RTC_NO_FOUND_LABELCATEGORY = 20		// 未找到对应Label或Category
        , RTC_DB_NOT_OPEN = 21			// 数据库未打开

        , RTC_SYSTEM_ERROR = 22
        , RTC_PROJECT_ERROR = 23
    }

    /// <summary>
    /// Return codes of SQLiteDB, each taken from the matching RT_CODE.
    /// </summary>
    public static class RetCodeDef
    {
        public const int RetCode_OK = (int)RT_CODE.RTC_SUCCESS;
        /// <summary>
        /// The name treats a read-only database as an OK outcome, but the value is the same 4 as
        /// RTC_FILE_READ_ONLY, so an int RetCode of 4 cannot tell the two names apart.
        /// </summary>
        public const int RetCode_OK_DBReadOnly = (int)RT_CODE.RTC_FILE_READ_ONLY;
        /// <summary>
        /// Maps to RTC_FAIL (1), the generic failure code.
        /// </summary>
        public const int RetCode_Unknow = (int)RT_CODE.RTC_FAIL;
        public const int RetCode_DBNotConnected = (int)RT_CODE.RTC_DB_CONNECTION_ERROR;
        public const int RetCode_DBNotExist = (int)RT_CODE.RTC_FILE_IS_NOT_EXIST;
        public const int RetCode_DBNotInitial = (int)RT_CODE.RTC_DB_INITIAL_FAILED;
        public const int RetCode_CreateDBError = (int)RT_CODE.RTC_CREATE_TABLE_ERROR;
        public const int RetCode_DBLabelNotInitialized = (int)RT_CODE.RTC_LABELCATEGORY_NO_INIT;
        public const int RetCode_CardNotExist = (int)RT_CODE.RTC_CONTACT_IS_NOT_EXIST;
    }

    /// <summary>
    /// No values are given, so members number from 0 in declaration order: COMMAND_SUSPEND is 3,
    /// eVersionIncorrect 4 and eDatabaseNotInstanced 5.
    /// </summary>
    public enum SQLCommandState
    {
        COMMAND_START,		/** 命令开始     */		
        COMMAND_NOT_FINISH,	/** 命令未结束   */		
        COMMAND_FINISH,		/** 命令结束     */		
        COMMAND_SUSPEND,	/** 命令已暂停   */		
        eVersionIncorrect,
        eDatabaseNotInstanced,
    }

    /// <summary>
    /// Implicit values run from EQUAL = 0 to SMALLER = 3.
    /// </summary>
    public enum Compare_Condiction
    {
        EQUAL,          //等于
        LIKE,           //类似
        GERATER,        //大于
        SMALLER,        //小于
    }

    public enum ORDER_TYPE
    {
        ASC,            // 升序
        DESC,           // 降序
    }

    public enum Binding_Method
    {
        AND_METHOD,     //条件绑定 and
        OR_METHOD,      //条件绑定 or
    }
}
