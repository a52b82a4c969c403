/*
 * Declares CloudSourceType as a public class that has no members.
 */
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.indexing.datacontract
{
    public class CloudSourceType
    {
    }
}
